/*
 * A credits menu page that scrolls a tall two-frame image through a 1280 by 600 window and returns
 * to the menu on B or Escape. Enter and Leave reset the scroll and toggle visibility. While the
 * page is hidden, Update only advances the back button hint, so the hint's leave animation can
 * finish.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using run.Animations;

namespace run.Menus
{
    class CreditsMainMenuMode : MenuMode
    {
        private const float InitialScrollOffset = -600.0f;

        private readonly Animation anim;
        private float scrollOffset;

        private bool visible;

        private DropButtonHint backButtonHint;

        private SoundEffect activateSound;

        public CreditsMainMenuMode(ContentManager content)
        {
            anim = new Animation(content, 0.2f, 0.0f, true, "credits1", "credits2");
            scrollOffset = InitialScrollOffset;

            backButtonHint = new DropButtonHint(content, "credits_back", "credits_b", false);
            activateSound = content.Load<SoundEffect>("menu_accept");
        }

        public override void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer, bool showing)
        {
            backButtonHint.Update(timeFactor);

            if (visible == false)
            {
                return;
            }

            // Scrolls 80 per time unit. With a frame 1400 high, one loop from -600 to past 1400
            // takes 25 units before the offset resets.
            scrollOffset += 80 * timeFactor;
            anim.Update(timeFactor);

            if (scrollOffset > anim.CurrentFrame.Height)
            {
                scrollOffset = InitialScrollOffset;
            }

            if (controls.HasButtonBeenPressed(Buttons.B) == true || controls.HasKeyBeenPressed(Keys.Escape) == true)
            {
                activateSound.Play();
                InvokeDone();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The source window starts at scrollOffset, so the initial -600 places the window
            // above the image's top edge.
            Rectangle sourceRectangle = new Rectangle(0, (int)scrollOffset, 1280, 600);
            Rectangle destinationRectangle = new Rectangle(0, 0, 1280, 600);
            backButtonHint.Draw(spriteBatch);
            anim.Draw(spriteBatch, sourceRectangle, destinationRectangle);
        }

        public override void Enter()
        {
            scrollOffset = InitialScrollOffset;
            backButtonHint.Enter();
            visible = true;
        }

        public override void Leave()
        {
            scrollOffset = InitialScrollOffset;
            backButtonHint.Leave();
            visible = false;
        }
    }
}
