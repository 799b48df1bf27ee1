/*
 * A sliding score board that can also offer an unlock in trial mode. Enter, Leave and FinalLeave
 * each replace the three Drop tweens whose values combine into the board's x position, and Enter
 * also fetches the scores through the callback. Update advances all tweens and hints. When the
 * screen isn't flagged as in trial but the XNA Guide reports trial mode, an X press opens the
 * Marketplace if the player can buy. A one-shot handler on an internal event then runs when the
 * Guide is next hidden and, if the game has left trial mode, reports the purchase and reloads the
 * scores. Draw shows the unlock hint, a pulsing not-allowed image or the score rows, then the
 * title, the optional next hint and the DrawEx hook, all shifted by the board position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using run.Tweenings;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace run.Menus 
{
    class HighscoreScreen
    {
        private readonly SpriteFont font;
        private readonly QueryScoresDelegate getScoresCallback;
        private readonly Texture2D scoreBoard;
        private readonly Texture2D highscoreBar;
        private readonly Animation title;
        private readonly ButtonHint nextButton;
        private readonly ButtonHint unlockButton;
        private readonly Texture2D notAllowed;
        private readonly FloatingBetween notAllowedAlpha;
        private readonly Action playerBoughtGameCallback;
        private readonly Vector2 titleCenter = new Vector2(640, 100);

        /// <summary>
        /// Null until Enter or a purchase loads it; drawScores draws no rows while it is null.
        /// </summary>
        private List<HighscoreScreenEntry> scores = null;
        private Drop enter;
        private Drop leave;
        private Drop finalLeave;
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check; Update raises it
        /// on every frame the Guide is hidden.
        /// </summary>
        private event Action GuideBecameInvisible = () => { };
        private CurrentPlayer currentPlayer;

        /// <summary>
        /// Set once in the constructor; when true, the unlock branch in Update and Draw is skipped
        /// even in trial mode.
        /// </summary>
        protected bool InTrial { get; private set; }
        
        private float CurrentX
        {
            // Each drop adds to this separately: enter and leave are subtracted from 1300 and
            // finalLeave is added, so for equal values the last one moves the board the other way.
            get { return 1300f - enter.Value - leave.Value + finalLeave.Value; }
        }

        public HighscoreScreen(
            ContentManager content, 
            string titlePath, 
            string nextButtonPath, 
            QueryScoresDelegate getScoresCallback,
            CurrentPlayer currentPlayer,
            Action playerBoughtGameCallback)
            : this(content, titlePath, nextButtonPath, getScoresCallback, false, currentPlayer, playerBoughtGameCallback)
        { }

        public HighscoreScreen(
            ContentManager content, 
            string titlePath, 
            string nextButtonPath, 
            QueryScoresDelegate getScoresCallback, 
            bool inTrial,
            CurrentPlayer currentPlayer,
            Action playerBoughtGameCallback) 
        {
            this.currentPlayer = currentPlayer;
            this.getScoresCallback = getScoresCallback;
            this.playerBoughtGameCallback = playerBoughtGameCallback;
            InTrial = inTrial;
            font = content.Load<SpriteFont>("font");
            scoreBoard = content.Load<Texture2D>("highscores_scoreboard");
            highscoreBar = content.Load<Texture2D>("highscore_bar");
            title = new Animation(content, 0.2f, 0f, true, titlePath + "1", titlePath + "2");
            // Without a next-button path there is no next hint, and Update and Draw check it for
            // null.
            if (nextButtonPath != null)
            {
                nextButton = new ButtonHint(content, nextButtonPath, "highscores_a", new Vector2(600f, 525f));
            }
            unlockButton = new ButtonHint(content, "highscores_unlock", "highscores_unlock_x", new Vector2(270f, 230f));

            notAllowed = content.Load<Texture2D>("not_allowed");
            notAllowedAlpha = new FloatingBetween(0f, 1f, 5f);

            // The drops are built here so Update and Draw have values to read before Enter is
            // called.
            enter = new Drop(0, 0, 0);
            leave = new Drop(0, 0, 0);
            finalLeave = new Drop(0, 0, 0);
        }

        public virtual void Update(float timeFactor, Controls controls)
        {
            // The event is raised before the X check, so a handler added later in this update runs
            // on the next one at the earliest.
            if (!Guide.IsVisible)
            {
                GuideBecameInvisible();
            }

            notAllowedAlpha.Update(timeFactor);
            enter.Update(timeFactor);
            leave.Update(timeFactor);
            finalLeave.Update(timeFactor);
            title.Update(timeFactor);
            unlockButton.Update(timeFactor);
            if (nextButton != null)
            {
                nextButton.Update(timeFactor);
            }

            // Only a screen not flagged as in trial offers the unlock, and X is ignored while the
            // Guide is visible.
            if (!InTrial && Guide.IsTrialMode)
            {
                if (!Guide.IsVisible && 
                    (controls.HasButtonBeenPressed(Buttons.X) || controls.HasKeyBeenPressed(Keys.X)))
                {
                    if (currentPlayer.PlayerCanBuy)
                    {
                        Guide.ShowMarketplace(controls.CurrentPlayer);
                        // The handler removes itself when it runs, so each X press that opens the
                        // Marketplace leads to one purchase check.
                        GuideBecameInvisible += onMarketplaceClosed;
                    }
                }
            }
        }

        private void onMarketplaceClosed()
        {
            // Unsubscribes first, so the check runs only once even though the event keeps being
            // raised on later frames.
            GuideBecameInvisible -= onMarketplaceClosed;
            // If the player closed the Marketplace without buying, nothing changes and the unlock
            // prompt stays.
            if (!Guide.IsTrialMode)
            {
                playerBoughtGameCallback();
                scores = getScoresCallback();
                OnMarketplaceClosedEx();
            }
        }

        protected virtual void OnMarketplaceClosedEx() { }

        public void Enter()
        {
            // Each state change builds fresh drops rather than reversing the old ones, so a call
            // made during an animation starts the new one from its own beginning.
            enter = new Drop(1500, 1300, 20f);
            leave = new EmptyDrop(0f);
            finalLeave = new EmptyDrop(0f);
            // The scores are fetched on every Enter, so a reopened screen shows newly loaded data.
            scores = getScoresCallback();
            EnterEx();
        }

        protected virtual void EnterEx() { }

        public void Leave()
        {
            enter = new EmptyDrop(1280f);
            leave = new Drop(1500, 1300, 20f);
            finalLeave = new EmptyDrop(0f);
        }

        public void FinalLeave()
        {
            enter = new EmptyDrop(1280f);
            leave = new EmptyDrop(0f);
            finalLeave = new Drop(1500, 1300, 20f);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            Vector2 drawPos = new Vector2(CurrentX, 0);
            spriteBatch.Draw(scoreBoard, drawPos, Color.White);

            // Trial mode replaces the score list with the unlock hint if the player can buy,
            // otherwise with the not-allowed image centred at x 640 with a pulsing alpha.
            if (!InTrial && Guide.IsTrialMode)
            {
                if (currentPlayer.PlayerCanBuy)
                {
                    unlockButton.Draw(spriteBatch, drawPos);
                }
                else
                {
                    Color color = new Color(1f, 1f, 1f, notAllowedAlpha.Value);
                    spriteBatch.Draw(notAllowed, new Vector2(640f - notAllowed.Width / 2f, 230f) + drawPos, color);
                }
            }
            else
            {
                drawScores(spriteBatch, drawPos);
            }
            
            // Centres the current title frame on titleCenter; for example a 400 by 80 frame starts
            // at 440, 60.
            Vector2 titlePos = titleCenter - new Vector2(title.CurrentFrame.Width, title.CurrentFrame.Height) / 2;
            title.Draw(spriteBatch, titlePos + drawPos);
            if (nextButton != null)
            {
                nextButton.Draw(spriteBatch, drawPos);
            }

            DrawEx(spriteBatch, drawPos);
        }

        private void drawScores(SpriteBatch spriteBatch, Vector2 offset)
        {
            if (scores != null)
            {
                // Rows start at y 165 and step 33 units; the columns sit at x 250, 500 and 750,
                // plus the board offset.
                int curY = 165;
                // Iterates GetScores, which subclasses may override, though the null check is on
                // the stored list.
                foreach (HighscoreScreenEntry hsse in GetScores())
                {
                    // The bar is centred on x 640, shifted 15 units left and drawn first, so the
                    // row's text is drawn on top of it at the same y.
                    if (hsse.Highlight)
                    {
                        Vector2 highscoreBarDrawPos = new Vector2(640f - highscoreBar.Width / 2f - 15f, curY) + offset;
                        spriteBatch.Draw(highscoreBar, highscoreBarDrawPos, Color.White);
                    }

                    Color color = Color.White;
                    string positionStr = sanitizeString(hsse.Position.ToString(), font);
                    // Right-aligns the text by prefixing two spaces per missing character, so
                    // position "3" gets 12 spaces to reach width 7.
                    positionStr = padString(positionStr, 7);
                    spriteBatch.DrawString(font, positionStr + ".", new Vector2(250, curY) + offset, color);
                    string gamerTag = sanitizeString(sanitizeGamerTag(hsse.GamerTag), font);
                    spriteBatch.DrawString(font, gamerTag, new Vector2(500, curY) + offset, color);
                    // The "0,0" format adds group separators and forces at least two digits:
                    // 1234567 gives "1,234,567" in a culture that groups with commas, and 5 gives
                    // "05".
                    string scoreStr = sanitizeString(String.Format("{0:0,0}", hsse.Score), font);
                    scoreStr = padString(scoreStr, 12);
                    spriteBatch.DrawString(font, scoreStr, new Vector2(750, curY) + offset, color);
                    curY += 33;
                }
            }
        }

        private string sanitizeGamerTag(string gamerTag)
        {
            // Tags longer than 18 characters are cut to 18 and get "...", which makes 21
            // characters.
            if (gamerTag.Length <= 18)
            {
                return gamerTag;
            }
            else
            {
                return gamerTag.Substring(0, 18) + "...";
            }
        }

        protected virtual void DrawEx(SpriteBatch spriteBatch, Vector2 offset) { }

        private string padString(string str, int padMax)
        {
            string ret = "";
            // When str is already padMax long or longer, toAdd is zero or negative, the loop
            // doesn't run, and str comes back unchanged.
            int toAdd = (padMax - str.Length);
            for (int i = 0; i < toAdd; ++i)
            {
                ret += "  ";
            }
            return ret + str;
        }

        private string sanitizeString(string str, SpriteFont font)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in str)
            {
                // Drops every character the sprite font has no glyph for, so DrawString receives
                // only characters the font can draw.
                if (font.Characters.Contains(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Hook for subclasses to change the rows drawn; by default it returns the list loaded by
        /// Enter or after a purchase.
        /// </summary>
        protected virtual List<HighscoreScreenEntry> GetScores()
        {
            return scores;
        }
    }
}
