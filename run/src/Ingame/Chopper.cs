/*
 * Base for helicopter objects, built from a body animation, two rotor textures drawn with a
 * pulsing alpha, and a world position that this class stores. Each Update runs the subclass hook
 * UpdateEx first, then passes the current position to Move and stores what it returns, then
 * advances the body animation and the rotor pulse by the eye-candy time factor. Subclasses choose
 * where it is drawn through GetDrawPosition. The hit box uses the stored position and the current
 * body frame size, so offsets used only for drawing don't move it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using run.Tweenings;
using Microsoft.Xna.Framework.Content;

namespace run.Ingame
{
    abstract class Chopper : GameObject
    {
        private Animation anim;
        private Texture2D mainRotor;
        private Texture2D rearRotor;
        /// <summary>
        /// Sine wobble with amplitude 0.5 that drives the rotor transparency.
        /// </summary>
        private Floating alpha;
        private Vector2 position;

        public abstract override ObjectType ObjectType { get; }
        public override bool Disposable { get { return false; } }

        protected abstract void UpdateEx(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam);
        protected abstract Vector2 Move(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam, Vector2 curPos);
        public abstract Vector2 GetDrawPosition(Camera cam);

        public override Vector2 HitBoxPosition { get { return position; } }
        /// <summary>
        /// The size follows the current frame, so it can change when the animation switches frames.
        /// </summary>
        public override Vector2 HitBoxSize { get { return new Vector2(anim.CurrentFrame.Width, anim.CurrentFrame.Height); } }
        protected Vector2 Position { get { return position; } }

        protected Chopper(IngameState parent, Animation anim, string mainRotor, string rearRotor, ContentManager content)
            : this(parent, Vector2.Zero, anim, mainRotor, rearRotor, content)
        { }
        
        protected Chopper(IngameState parent, Vector2 position, Animation anim, string mainRotor, string rearRotor, ContentManager content)
            : base(parent, content)
        {
            this.position = position;
            this.anim = anim;
            this.mainRotor = content.Load<Texture2D>(mainRotor);
            this.rearRotor = content.Load<Texture2D>(rearRotor);
            alpha = new Floating(0.5f, 70f);
        }

        public override void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
        {
            UpdateEx(gameplayTimeFactor, eyeCandyTimeFactor, cam);
            // Move receives the position from before this update, and UpdateEx has already run, so
            // any tween it advanced is read at its new value here.
            position = Move(gameplayTimeFactor, eyeCandyTimeFactor, cam, position);
            anim.Update(eyeCandyTimeFactor);
            alpha.Update(eyeCandyTimeFactor);
        }

        public override void Draw(SpriteBatch spriteBatch, Camera cam)
        {
            Vector2 drawPosition = GetDrawPosition(cam);
            anim.Draw(spriteBatch, drawPosition);
            // Alpha is 0.5 plus a value in [-0.5, 0.5], so the rotors fade between fully clear and
            // opaque; at phase 0 they are half transparent.
            Color rotorColor = new Color(1f, 1f, 1f, 0.5f + alpha.Value);
            spriteBatch.Draw(mainRotor, drawPosition, rotorColor);
            spriteBatch.Draw(rearRotor, drawPosition, rotorColor);
        }

        /// <summary>
        /// Called apart from Draw, so doors can be drawn at a different point in the draw order
        /// than the body.
        /// </summary>
        public virtual void DrawDoors(SpriteBatch spriteBatch, Camera cam)
        {
            // nothing to do
        }
    }
}
