/*
 * A stationary mine obstacle with a flashing A button hint drawn above it; Obstacle's Update
 * drives it and calls the overrides here.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;

namespace run.Ingame
{
    class Mine : Obstacle
    {
        private readonly Animation buttonAAnimation;

        public Mine(IngameState parent, float posX, float groundY, ContentManager content)
            : base(parent, posX, groundY, loadAnimation(content), content)
        {
            buttonAAnimation = new Animation(content, 0.2f, 0f, true, new string[] { "a1", "a2" });
        }

        private static Animation loadAnimation(ContentManager content)
        {
            return new Animation(content, 0.3f, 0.0f, true, new string[] { "mine1", "mine2", "mine3" });
        }

        /// <summary>
        /// Non-player actors such as zombies trigger the mine on any hitbox overlap. A player
        /// triggers it only when the horizontal centres lie within 50: a player centred at 300 and
        /// a mine at 340 are 40 apart and trigger it, while at 360 they are 60 apart and pass.
        /// </summary>
        protected override bool CheckCollision(GameObject actor)
        {
            Player player = actor as Player;
            if (player == null)
            {
                return true;
            }

            float playerMid = player.HitBoxPosition.X + player.HitBoxSize.X / 2;
            float mineMid = HitBoxPosition.X + HitBoxSize.X / 2;
            float distance = Math.Abs(playerMid - mineMid);

            return distance < 50;
        }

        protected override void CreateExplosion()
        {
            Parent.CreateExplosion(Position + HitBoxSize / 2, Explosion.ExplosionType.Mine);
        }

        /// <summary>
        /// The position comes back unchanged, so the mine stays put in world space. The hook only
        /// animates the button hint.
        /// </summary>
        protected override Vector2 Move(Vector2 curPos, float timeFactor, float eyeCandyTimeFactor)
        {
            buttonAAnimation.Update(timeFactor);
            return curPos;
        }

        protected override void DrawEx(SpriteBatch spriteBatch, Camera cam)
        {
            buttonAAnimation.Draw(spriteBatch, Position - new Vector2(10, 100) - cam.Position);
        }
    }
}
