/*
 * A concrete helicopter that follows the camera and wobbles once its entry tween finishes. A
 * Linear tween gives its vertical offset from the camera; on retry it is built as Linear(0f, 0f)
 * instead of Linear(70f, -400f, 0f). A wobble offset and a door animation sit on top, and the
 * doors are drawn separately through DrawDoors at a fixed offset from the body.
 */
using run.Tweenings;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using run.Animations;

namespace run.Ingame
{
    class MainChopper : Chopper
    {
        private FloatingVector2 offset;
        private Linear descendIntoScreen;
        private readonly Animation doorAnim;

        public override ObjectType ObjectType { get { return ObjectType.Chopper; } }

        public MainChopper(IngameState parent, ContentManager content, bool retry)
            : base(parent, createAnimation(content), "main_rotor", "rear_rotor", content) 
        {
            // Sine wobble of up to 20 units horizontally and 10 vertically, with the vertical axis
            // cycling four times as fast.
            offset = new FloatingVector2(new Vector2(20f, 10f), new Vector2(1f, 4f));
            descendIntoScreen = retry ? new Linear(0f, 0f) : new Linear(70f, -400f, 0f);
            doorAnim = new Animation(content, 0.3f, 0f, true, "door1", "door2");
        }

        private static Animation createAnimation(ContentManager content)
        {
            return new Animation(content, 0.3f, 0f, true, "chopper1", "chopper2");        
        }

        protected override void UpdateEx(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
        {
            doorAnim.Update(eyeCandyTimeFactor);
            descendIntoScreen.Update(eyeCandyTimeFactor);
            // The wobble phase stays at zero until the entry tween is done, so the wobble starts
            // from no offset.
            if (descendIntoScreen.Done)
            {
                offset.Update(eyeCandyTimeFactor);
            }
        }

        protected override Vector2 Move(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam, Vector2 curPos)
        {
            // While the player is alive the X position is pinned 450 units right of the camera.
            // After that it flies on from where it was at 500 units per gameplay time unit, so a
            // factor of 0.016 moves it 8 units. Y tracks the camera in both cases.
            if (Parent.PlayerAlive)
            {
                return new Vector2(cam.Position.X + 450f, cam.Position.Y + descendIntoScreen.Value);
            }
            return new Vector2(curPos.X + 500f * gameplayTimeFactor, cam.Position.Y + descendIntoScreen.Value);
        }

        public override Vector2 GetDrawPosition(Camera cam)
        {
            // The wobble changes only the drawn position; the hit box still uses Position.
            return Position + offset.Value - cam.Position;
        }

        public override void DrawDoors(SpriteBatch spriteBatch, Camera cam)
        {
            base.DrawDoors(spriteBatch, cam);
            var drawPosition = GetDrawPosition(cam);
            // Door frames are placed 335, 125 from the body's draw position, so they wobble with
            // it.
            doorAnim.Draw(spriteBatch, drawPosition + new Vector2(335f, 125f));
        }
    }
}
