/*
 * An abstract base for in-game overlays. Each overlay states its target volume, whether the HUD
 * shows, whether pausing is allowed and how much of the game stops, and it supplies Update and
 * Draw. FadeSpeed defaults to 1.
 */
using Microsoft.Xna.Framework.Graphics;

namespace run.Ingame.Overlays
{
    abstract class Overlay
    {
        public abstract float TargetVolume { get; }

        public virtual float FadeSpeed
        {
            get { return 1.0f; }
        }

        public abstract bool ShowHud { get; }
        public abstract bool CanPause { get; }
        public abstract StopGame StopGame { get; }
        public abstract void Update(float timeFactor, Controls controls, CurrentPlayer currentPlayer);
        public abstract void Draw(SpriteBatch spriteBatch);
    }
}
