/*
 * Shows a countdown of four two-frame animations, centered on a 1280 by 720 area. A counter rises
 * by 0.7 per time unit, and its integer part picks the animation, clamped to the last one. The
 * overlay stays visible until the counter reaches 5, and only after that does it let the HUD show.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;

namespace run.Ingame.Overlays
{
    class CountdownOverlay : Overlay
    {
        readonly Animation[] countdown;
        /// <summary>
        /// Counts from 3 up to just below 5 all clamp to index 3, so the last animation covers two
        /// counter steps.
        /// </summary>
        Animation CurrentCountDown { get { return countdown[(int)MathHelper.Clamp(count, 0, countdown.Length - 1)]; } }
        float count;
        /// <summary>
        /// Visible while count is below 5, which is countdown.Length + 1.
        /// </summary>
        bool Visible { get { return (int)count < countdown.Length + 1; } }

        public override float TargetVolume { get { return 1.0f; } }
        public override bool CanPause { get { return true; } }
        public override bool ShowHud { get { return !Visible; } }
        public override StopGame StopGame { get { return StopGame.StopNothing; } }

        public CountdownOverlay(ContentManager content)
        {
            countdown = new[]
                {
                    new Animation(content, 0.2f, 0, true, "3_1","3_2"),
                    new Animation(content, 0.2f, 0, true, "2_1","2_2"),
                    new Animation(content, 0.2f, 0, true, "1_1","1_2"),
                    new Animation(content, 0.2f, 0, true, "gettothachoppa1","gettothachoppa2")
                };
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer)
        {
            // At 0.7 per time unit, each of the first three animations shows for about 1.43 time
            // units and the last for about 2.86.
            count += 0.7f * timeFactor;

            // Every animation advances, including those not on screen.
            foreach (Animation anim in countdown)
                anim.Update(timeFactor);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
                return;

            var frameSize = new Vector2(CurrentCountDown.CurrentFrame.Width, CurrentCountDown.CurrentFrame.Height);

            Vector2 screenSize = new Vector2(1280, 720);

            // For example, a 400 by 200 frame gets its top-left corner at (440, 260).
            Vector2 topLeft = screenSize / 2.0f - frameSize / 2.0f;

            CurrentCountDown.Draw(spriteBatch, topLeft);
        }
    }
}
