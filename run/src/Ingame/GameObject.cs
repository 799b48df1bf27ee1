/*
 * Common base for objects in a running game. Each one holds its parent IngameState and the
 * ContentManager, reports an object type, whether it can be disposed, and an axis-aligned hit box.
 * It is updated with separate gameplay and eye-candy time factors and drawn through a camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace run.Ingame
{
    abstract class GameObject
    {
        protected IngameState Parent { get; private set; }
        protected ContentManager Content { get; private set; }

        public abstract ObjectType ObjectType { get; }
        public abstract bool Disposable { get; }
        public abstract Vector2 HitBoxPosition { get; }
        public abstract Vector2 HitBoxSize { get; }

        protected GameObject(IngameState parent, ContentManager content)
        {
            Parent = parent;
            Content = content;
        }

        public abstract void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam);
        public abstract void Draw(SpriteBatch spriteBatch, Camera cam);

        /// <summary>
        /// Axis-aligned box overlap test with inclusive edges, so boxes that only touch count: A at
        /// x 0 with width 10 and B at x 10 collide.
        /// </summary>
        public bool DoesCollide(GameObject other)
        {
            return
                HitBoxPosition.X + HitBoxSize.X >= other.HitBoxPosition.X
                && HitBoxPosition.X <= other.HitBoxPosition.X + other.HitBoxSize.X
                && HitBoxPosition.Y + HitBoxSize.Y >= other.HitBoxPosition.Y
                && HitBoxPosition.Y <= other.HitBoxPosition.Y + other.HitBoxSize.Y;
        }
    }
}
