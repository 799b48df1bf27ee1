/*
 * Splash screen that shows a logo, then after two time units adds an overlay image and plays a
 * sound. After another 1.5 units it asks the parent to fade and raises Done from the fade
 * callback.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace run.Menus
{
    class DeveloperLogoState : GameState
    {
        public override float TargetVolume
        {
            get { return 1f; }
        }

        public override bool ForegroundIfPrevious
        {
            get { return true; }
        }

        Texture2D tex;

        Texture2D yay;
        TimeOut timeOut;
        bool yayVisible;

        public event Action Done = () => { };

        public DeveloperLogoState(RunGame parent, ContentManager content)
        {
            tex = content.Load<Texture2D>("devlogo");
            yay = content.Load<Texture2D>("yay");

            // The sound is a local captured by the closure rather than kept as a field.
            SoundEffect yaySound = content.Load<SoundEffect>("yaysound");

            timeOut = new TimeOut(2f, () =>
            {
                yayVisible = true;
                yaySound.Play();
                // The callback swaps in a second timer, and because Update advances only the
                // current timeOut field, that timer drives the next stage.
                timeOut = new TimeOut(1.5f, () =>
                    {
                        parent.DoFade(() => { Done(); });
                    });
            });
        }

        public override void Update(float timeFactor, Controls controls,
            CurrentPlayer currentPlayer)
        {
            timeOut.Update(timeFactor);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(tex, new Vector2(), Color.White);
            if (yayVisible)
                spriteBatch.Draw(yay, new Vector2(623f, 242f), Color.White);
        }
    }
}
