/*
 * Base for game screens: each reports a target volume, a ForegroundIfPrevious flag and a fade
 * speed (1 unless overridden), is updated with controls and the current player, and then drawn.
 */
using Microsoft.Xna.Framework.Graphics;

namespace run
{
    abstract class GameState
    {
        public abstract float TargetVolume { get; }
        public abstract bool ForegroundIfPrevious { get; }

        public virtual float FadeSpeed { get { return 1f; } }

        protected GameState() { }

        public abstract void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer);
        public abstract void Draw(SpriteBatch spriteBatch);
    }
}
