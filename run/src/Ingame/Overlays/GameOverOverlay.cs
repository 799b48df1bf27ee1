/*
 * Game-over screen that stops scrolling, draws the score and the player's best local score, and
 * maps inputs to restart, a highscore view, and a return to the main menu. While the highscore
 * view is active, input goes to the embedded HighscoresMenuMode and this overlay's own title and
 * buttons are hidden. When that mode raises Done, control comes back here. The highscore lists are
 * handed over as lambdas, so the mode always reads the current fields.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using run.Animations;
using run.Highscores;
using run.Menus;

namespace run.Ingame.Overlays
{
    class GameOverOverlay : Overlay
    {
        readonly Vector2 titleCenter = new Vector2(640f, 180f);
        readonly Vector2 scoreCenter = new Vector2(640f, 250f);

        public override bool CanPause
        {
            get { return false; }
        }

        public override float TargetVolume
        {
            get { return 1f; }
        }

        public override bool ShowHud
        {
            get { return false; }
        }

        public override StopGame StopGame
        {
            get { return StopGame.StopScrolling; }
        }

        /// <summary>
        /// Passed to the highscore mode while it is hidden, so it receives no input.
        /// </summary>
        Controls emptyControls;

        ScoreCounter scoreCounter;
        ScoreCounter highScoreCounter;

        Texture2D background;

        CurrentPlayer currentPlayer;
        Animation title;

        ButtonHint highscoresButton;
        ButtonHint retryButton;
        ButtonHint backToMainMenuButton;

        HighscoreList localScores;
        HighscoreList globalScores;

        string gamerTag;
        int score;
        int highScore;

        HighscoresMenuMode highscoresMode;

        bool hideText;
        bool showingHighscores;

        /// <summary>
        /// Set on return from highscores, so the press that closed them, already handled earlier in
        /// the same Update, is not also read as a game-over action.
        /// </summary>
        bool ignoreControls;

        /// <summary>
        /// We want to prevent the player from accidentally scrolling throught
        /// the menu, so add a short per-action delay.
        /// </summary>
        float controlDelay;

        SoundEffect activateSound;

        public event Action LocalScoresUpdateRequired;

        /// <summary>
        /// Default empty handlers let the overlay raise these events without checking for a
        /// subscriber.
        /// </summary>
        public event Action RestartGame = () => { };
        public event Action BackToMainMenu = () => { };

        public GameOverOverlay(ContentManager content, HighscoreList localScores,
            HighscoreList globalScores, string gamerTag, int score,
            Controls controls, CurrentPlayer currentPlayer)
        {
            emptyControls = new Controls();

            this.background = content.Load<Texture2D>("death_bg");
            this.currentPlayer = currentPlayer;

            title = new Animation(content, 0.2f, 0f, true,
                "death_omgdead1", "death_omgdead2");
            retryButton = new ButtonHint(content, "death_retry",
                "highscores_a", new Vector2(790f, 480f));
            highscoresButton = new ButtonHint(content, "death_highscores",
                "highscores_x", new Vector2(265f, 480f));
            backToMainMenuButton = new ButtonHint(content, "death_mainmenu",
                "highscores_b", new Vector2(685f, 565f));

            activateSound = content.Load<SoundEffect>("menu_accept");

            // The best score comes from the local list as given, so a tag with no entries yields
            // 0.
            var scores = localScores.Scores.Where(s => s.GamerTag == gamerTag);
            highScore = (scores.Count() > 0) ?
                scores.Max(s => s.Score) : 0;           

            scoreCounter = new ScoreCounter(content, new string[] {
                "scoretext1", "scoretext2" });
            highScoreCounter = new ScoreCounter(content, new string[] {
                "teh_rulor1", "teh_rulor2" });

            this.localScores = localScores;
            this.globalScores = globalScores;
            this.gamerTag = gamerTag;
            this.score = score;
            highscoresMode = new HighscoresMenuMode(content,
                () => this.localScores,
                () => this.globalScores,
                this.getHighlight,
                this.getScoreToCenterOn,
                controls, currentPlayer);
            highscoresMode.Done += switchToGameOver;
            highscoresMode.PlayerBoughtGame += () => LocalScoresUpdateRequired();

            // Set only here, so the delay applies once after the overlay appears and not after
            // returning from highscores.
            controlDelay = .4f;
        }

        /// <summary>
        /// Centers the highscore view on the first local entry with the current player's tag. When
        /// none is listed, it falls back to a fresh entry built from this run's tag and score.
        /// </summary>
        HighscoreEntry getScoreToCenterOn()
        {
            foreach (var entry in localScores.Scores)
            {
                if (entry.GamerTag == currentPlayer.GamerTag)
                    return entry;
            }
            return new HighscoreEntry(gamerTag, score);
        }

        HighscoreEntry getHighlight()
        {
            return new HighscoreEntry(gamerTag, score);
        }

        void switchToGameOver()
        {
            showingHighscores = false;

            highscoresMode.Leave();

            ignoreControls = true;
        }

        void switchToHighscores()
        {
            // Enter is called before the flag is set, so the next Update passes the real controls
            // to the mode.
            highscoresMode.Enter();

            showingHighscores = true;
        }

        public override void Update(float timeFactor, Controls controls,
            CurrentPlayer currentPlayer)
        {
            // Animations keep advancing even while the highscore view is up, so they stay in step
            // when control returns.
            scoreCounter.Update(timeFactor);
            highScoreCounter.Update(timeFactor);
            title.Update(timeFactor);
            retryButton.Update(timeFactor);
            highscoresButton.Update(timeFactor);
            backToMainMenuButton.Update(timeFactor);

            // The highscore mode is updated every frame, even when hidden, and is told its
            // visibility through the last argument.
            highscoresMode.Update(timeFactor,
                showingHighscores ? controls : emptyControls, currentPlayer,
                showingHighscores);

            if (ignoreControls)
            {
                ignoreControls = false;
                return;
            }

            // controlDelay keeps counting below zero, so once it passes zero this check never
            // blocks again.
            controlDelay -= timeFactor;
            if (controlDelay > 0) return;

            if (!showingHighscores)
                updateControls(controls);
        }

        void updateControls(Controls controls)
        {
            // Each action plays the accept sound before it raises its event or switches view.
            if (controls.HasKeyBeenPressed(Keys.Enter)
                || controls.HasButtonBeenPressed(Buttons.A)
                || controls.HasButtonBeenPressed(Buttons.Start))
            {
                activateSound.Play();
                RestartGame();
            }
            if (controls.HasKeyBeenPressed(Keys.LeftControl)
                || controls.HasButtonBeenPressed(Buttons.X))
            {
                activateSound.Play();
                switchToHighscores();
            }
            if (controls.HasKeyBeenPressed(Keys.Escape)
                || controls.HasButtonBeenPressed(Buttons.B))
            {
                activateSound.Play();
                BackToMainMenu();
                // Hiding the text leaves only the background drawn from now on.
                hideText = true;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, Vector2.Zero, Color.White);

            if (hideText) return;

            if (!showingHighscores)
            {
                // Centers the title by subtracting half of its current frame size from
                // titleCenter.
                Vector2 titlePosition = titleCenter - new Vector2(
                    title.CurrentFrame.Width, title.CurrentFrame.Height)/2f;
                title.Draw(spriteBatch, titlePosition);

                scoreCounter.Draw(spriteBatch, score, scoreCenter,
                    ScoreCounter.Alignment.Center);
                // The best score sits 70 units below the current score.
                highScoreCounter.Draw(spriteBatch, highScore,
                    scoreCenter + new Vector2(0f, 70f), ScoreCounter.Alignment.Center);
                retryButton.Draw(spriteBatch);
                highscoresButton.Draw(spriteBatch);
                backToMainMenuButton.Draw(spriteBatch);
            }

            highscoresMode.Draw(spriteBatch);
        }
    }
}
