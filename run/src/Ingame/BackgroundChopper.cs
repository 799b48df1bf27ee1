/*
 * A decorative chopper that flies right using the eye-candy time factor, at 100 units per time
 * unit while the player lives and 600 after the player dies. Its drawn position adds a floating
 * offset to its real position. It reports itself disposable while its hit box lies more than 1280
 * units to the right of the camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using run.Animations;
using run.Tweenings;

namespace run.Ingame
{
    class BackgroundChopper : Chopper
    {
        readonly FloatingVector2 offset;
        bool disposable;

        public override ObjectType ObjectType
        {
            get { return ObjectType.BackgroundChopper; }
        }

        public override bool Disposable
        {
            get { return disposable; }
        }

        public BackgroundChopper(IngameState parent, Vector2 position, ContentManager content)
            : base(parent, position, createAnimation(content), "main_rotor_bg", "rear_rotor_bg", content)
        {
            // Each component of the second vector gets a GameRandom.GetFloat() term, so separately
            // created choppers float at different rates.
            offset = new FloatingVector2(new Vector2(10f, 10f), new Vector2(0.5f + GameRandom.GetFloat(), 3 + GameRandom.GetFloat()));
        }

        static Animation createAnimation(ContentManager content)
        {
            return new Animation(content, 0.3f, 0, true, "chopper_bg1", "chopper_bg2", "chopper_bg3");
        }

        protected override void UpdateEx(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
        {
            offset.Update(eyeCandyTimeFactor);
            
            // This is recomputed on every update rather than latched.
            disposable = HitBoxPosition.X > (cam.Position.X + 1280);
        }

        protected override Vector2 Move(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam, Vector2 curPos)
        {
            // For example, at a time factor of 0.016 the chopper moves 1.6 units per update while
            // the player lives and 9.6 units after the player dies.
            Vector2 speed = !Parent.PlayerAlive ? new Vector2(600, 0) : new Vector2(100, 0);

            return curPos + speed * eyeCandyTimeFactor;
        }

        public override Vector2 GetDrawPosition(Camera cam)
        {
            return Position + offset.Value;
        }
    }
}
