/*
 * A highscore screen that adds an X toggle between the base list of scores around the player's own
 * and a top-ten list. The top-ten list is fetched through its callback on entering the screen and
 * again after the marketplace closes. GetScores then picks the list according to the toggle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace run.Menus
{
    class TopTenHighscoreScreen : HighscoreScreen
    {
        private readonly ButtonHint toTop10;
        private readonly ButtonHint toOwnScore;

        private readonly QueryScoresDelegate getTopTenCallback;

        private bool showingTopTen = false;

        private SoundEffect activateSound;

        private List<HighscoreScreenEntry> top10Scores;

        public TopTenHighscoreScreen(ContentManager content, string titlePath, string nextButtonPath, QueryScoresDelegate getScoresAroundOwnCallback, QueryScoresDelegate getTopTenCallback, CurrentPlayer currentPlayer, System.Action playerBoughtGameCallback)
            : base(content, titlePath, nextButtonPath, getScoresAroundOwnCallback, currentPlayer, playerBoughtGameCallback)
        {
            this.getTopTenCallback = getTopTenCallback;

            toTop10 = new ButtonHint(content, "highscores_totop10_", "highscores_x", new Vector2(200f, 525f));
            toOwnScore = new ButtonHint(content, "highscores_toownscore", "highscores_x", new Vector2(200f, 525f));

            activateSound = content.Load<SoundEffect>("menu_accept");
        }

        public override void Update(float timeFactor, Controls controls)
        {
            toTop10.Update(timeFactor);
            toOwnScore.Update(timeFactor);

            // X is accepted only when InTrial is true or the game is not in trial mode, and DrawEx
            // hides the hint in exactly the other case.
            if (InTrial || Guide.IsTrialMode == false)
            {
                if (controls.HasButtonBeenPressed(Buttons.X) || controls.HasKeyBeenPressed(Keys.X))
                {
                    activateSound.Play();
                    showingTopTen = !showingTopTen;
                }
            }

            // The base runs after the toggle, so it sees the newly chosen list on the same frame.
            base.Update(timeFactor, controls);
        }

        protected override void DrawEx(SpriteBatch spriteBatch, Vector2 offset)
        {
            if (InTrial == false && Guide.IsTrialMode == true)
            {
                return;
            }

            // The hint names the view that X switches to, not the view now shown.
            if (showingTopTen == true)
            {
                toOwnScore.Draw(spriteBatch, offset);
            }
            else
            {
                toTop10.Draw(spriteBatch, offset);
            }
        }

        protected override void OnMarketplaceClosedEx()
        {
            top10Scores = getTopTenCallback();
        }

        protected override void EnterEx()
        {
            top10Scores = getTopTenCallback();
        }

        /// <summary>
        /// showingTopTen is not reset in EnterEx, so the chosen view persists when the screen is
        /// left and entered again.
        /// </summary>
        protected override List<HighscoreScreenEntry> GetScores()
        {
            if (showingTopTen == true)
            {
                return top10Scores;
            }
            return base.GetScores();
        }
    }
}
