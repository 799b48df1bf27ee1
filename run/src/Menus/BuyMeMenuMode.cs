/*
 * A buy screen. The background slides in from the right while the artwork, button hints and a
 * scrolling banner come in vertically, driven by three DropInAndOut tweens that Enter and Leave
 * start together. Outside trial mode, the screen reports done once while it is showing. B or
 * Escape plays a sound and finishes. A or Enter opens the marketplace when the player can buy and
 * finishes otherwise. A player who cannot buy sees a pulsing not-allowed image instead of the
 * hints.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using run.Animations;
using run.Tweenings;

namespace run.Menus
{
    class BuyMeMenuMode : MenuMode
    {
        /// <summary>
        /// This is fixed at construction; Update ignores its currentPlayer parameter and uses this
        /// field.
        /// </summary>
        readonly CurrentPlayer currentPlayer;
        readonly SoundEffect activateSound;
        readonly Texture2D background;
        readonly Animation stuff;
        readonly ButtonHint buyItHint;
        readonly ButtonHint noWaiHint;
        readonly ScrollingAnimation scrollText;
        readonly ScrollingAnimation scroll;
        readonly DropInAndOut backgroundEnter;
        readonly DropInAndOut stuffEnter;
        readonly DropInAndOut scrollEnter;

        readonly Texture2D notAllowed;
        readonly FloatingBetween notAllowedAlpha;

        /// <summary>
        /// Set once the non-trial check has called InvokeDone, so later updates do not call it
        /// again.
        /// </summary>
        bool obsolete;
        /// <summary>
        /// Set by Enter. On the first update after entering, Update returns at once, so no input is
        /// handled and no tween advances on that update.
        /// </summary>
        bool firstFrame;

        public BuyMeMenuMode(ContentManager content, CurrentPlayer currentPlayer)
        {
            this.currentPlayer = currentPlayer;

            background = content.Load<Texture2D>("buyme_bg");
            stuff = new Animation(content, 0.3f, 0, true, "buyme_stuff1", "buyme_stuff2");
            buyItHint = new ButtonHint(content, "buyme_buyit", "buyme_a", new Vector2(230, 415));
            noWaiHint = new ButtonHint(content, "buyme_nowai", "buyme_b", new Vector2(720, 415));
            scroll = new ScrollingAnimation(new Animation(content, 1, 0, false, "buyme_scroll"));
            scrollText = new ScrollingAnimation(new Animation(content, 1, 0, false, "buyme_scrolltext"));

            notAllowed = content.Load<Texture2D>("not_allowed");
            notAllowedAlpha = new FloatingBetween(0, 1, 5);

            backgroundEnter = new DropInAndOut(1500, 1300, 20);
            stuffEnter = new DropInAndOut(1500, 740, 20);
            scrollEnter = new DropInAndOut(1500, 740, 20);
            activateSound = content.Load<SoundEffect>("menu_accept");
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer, bool showing)
        {
            if (firstFrame)
            {
                firstFrame = false;
                return;
            }

            if (!Guide.IsTrialMode)
            {
                if (!obsolete && showing)
                {
                    obsolete = true;
                    InvokeDone();
                }
            }

            notAllowedAlpha.Update(timeFactor);

            stuff.Update(timeFactor);
            buyItHint.Update(timeFactor);
            noWaiHint.Update(timeFactor);

            scrollText.Update(timeFactor);
            // The text offset drops by 50 per time unit on top of the text's own animation.
            scrollText.Offset -= 50 * timeFactor;

            backgroundEnter.Update(timeFactor);
            stuffEnter.Update(timeFactor);
            scrollEnter.Update(timeFactor);

            // Both key checks run in the same update, so B and A pressed together can each act.
            if (controls.HasKeyBeenPressed(Keys.Escape) || controls.HasButtonBeenPressed(Buttons.B))
            {
                activateSound.Play();
                InvokeDone();
            }

            if (controls.HasKeyBeenPressed(Keys.Enter) || controls.HasButtonBeenPressed(Buttons.A))
            {
                // PlayerCanBuy decides between opening the marketplace for the controlling player
                // and simply finishing.
                if (this.currentPlayer.PlayerCanBuy)
                    Guide.ShowMarketplace(controls.CurrentPlayer);
                else
                    InvokeDone();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The background's X is 1280 minus its tween value, so a value of 1280 puts the left
            // edge at 0. The artwork and hints use -720 plus their tween, so a value of 720 lands
            // them at Y 0.
            spriteBatch.Draw(background, new Vector2(1280 - backgroundEnter.Value, 0), Color.White);
            stuff.Draw(spriteBatch, new Vector2(0, -720 + stuffEnter.Value));

            if (currentPlayer.PlayerCanBuy)
            {
                buyItHint.Draw(spriteBatch, new Vector2(0, -720 + stuffEnter.Value));
                noWaiHint.Draw(spriteBatch, new Vector2(0, -720 + stuffEnter.Value));
            }

            else
            {
                var color = new Color(1, 1, 1, notAllowedAlpha.Value);
                // Centered on X 640 and drawn 380 units below the artwork's -720 base.
                spriteBatch.Draw(notAllowed, new Vector2(640 - notAllowed.Width / 2.0f, -340 + stuffEnter.Value), color);
            }


            // The scroll and its text get 720 minus the scroll tween, so the value passed falls as
            // the tween rises.
            scroll.Draw(spriteBatch, 720 - scrollEnter.Value);
            scrollText.Draw(spriteBatch, 720 - scrollEnter.Value);
        }

        public override void Leave()
        {
            backgroundEnter.Leave();
            stuffEnter.Leave();
            scrollEnter.Leave();
        }

        public override void Enter()
        {
            firstFrame = true;

            backgroundEnter.Enter();
            stuffEnter.Enter();
            scrollEnter.Enter();
        }
    }
}
