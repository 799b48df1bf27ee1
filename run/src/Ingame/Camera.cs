/*
 * Tracks a camera that follows a target at a fixed offset and converts world positions to screen
 * positions. It adds a constant floating shake and an optional vertical shake on top of the stored
 * position. Update must be called each frame to advance both shakes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using run.Tweenings;

namespace run.Ingame
{
    class Camera
    {
        public Vector2 Position
        {
            get
            {
                // The getter adds shake to the value, but the setter stores the unshaken value, so
                // shake never accumulates into position.
                Vector2 offset = (shake == null)
                    ? Vector2.Zero : new Vector2(0f, shake.Value);
                offset += permanentShake.Value;
                return position + offset;
            }
            set { position = value; }
        }

        Vector2 offset;
        Vector2 position;

        DiminishingFloating shake;
        FloatingVector2 permanentShake;

        public Camera(Vector2 offset)
        {
            this.offset = offset;
            permanentShake = new FloatingVector2(
                new Vector2(10f, 5f), new Vector2(2.5f, 5f));
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D tex,
            Vector2 position)
        {
            spriteBatch.Draw(tex, position - Position, Color.White);
        }
        
        public void Update(float timeFactor)
        {
            if (shake != null) shake.Update(timeFactor);
            permanentShake.Update(timeFactor);
        }

        public void CenterOn(Vector2 center)
        {
            Position = center + offset;
        }

        public void Shake(float intensity)
        {
            // Each call replaces any running shake, so a new shake restarts it rather than adding
            // to it.
            shake = new DiminishingFloating(30f, intensity, 40f);
        }
    }
}
