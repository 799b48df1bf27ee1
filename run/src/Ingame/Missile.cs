/*
 * A missile obstacle that enters 400 units above the ground and falls along a drop curve while
 * flying forward, then slows and finally moves backward. Each Move call advances its sprite, spark
 * and overhead animations, plus a smoke timer whose trigger spawns smoke through the parent state.
 * Drawing adds sparks when Sparks is set and an extra animation 100 units above the missile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using run.Animations;
using run.Tweenings;

namespace run.Ingame
{
    class Missile : Obstacle
    {
        readonly float spawnY;

        readonly Drop dropAnimation;

        readonly Animation sparkAnimation;
        public bool Sparks { get; set; }

        readonly Regularly spawnSmoke;

        readonly Animation lsAnimation;

        public Missile(IngameState parent,
            float posX, float groundY, ContentManager content)
            : base(parent, posX, groundY - 400f, LoadAnimation(content),
                content)
        {
            spawnY = groundY - 400f;

            dropAnimation = new Drop(200, 200, 20);

            sparkAnimation = new Animation(content, 0.08f, 0f, true,
                "spark1", "spark2", "spark3", "spark4", "spark5");

            spawnSmoke = new Regularly(.15f);
            spawnSmoke.Triggered += onSpawnSmoke;

            lsAnimation = new Animation(content, 0.2f, 0f, true,
                "ls1", "ls2");
        }

        void onSpawnSmoke()
        {
            // Jitters each puff by up to 5 units horizontally and 10 vertically, and picks texture
            // prefix smoke1_ or smoke2_.
            Vector2 offset = new Vector2(GameRandom.GetFloat(10f) - 5,
                GameRandom.GetFloat(20f) - 10);
            Vector2 smokePosition = new Vector2(70f, 20f);
            Vector2 smokeVelocity = new Vector2(350f*2f, 0f);

            Parent.CreateSmoke(Position + smokePosition + offset,
                smokeVelocity, string.Format("smoke{0:d}_",
                GameRandom.GetInt(2) + 1));
        }

        static Animation LoadAnimation(ContentManager content)
        {
            return new Animation(content, 0.3f, 0f, true,
                "missile1", "missile2", "missile3");
        }

        protected override void CreateExplosion()
        {
            Parent.CreateExplosion(Position + new Vector2(0f, 200f),
                Explosion.ExplosionType.Mine);
        }

        protected override Vector2 Move(Vector2 curPos, float timeFactor,
            float eyeCandyTimeFactor)
        {
            sparkAnimation.Update(timeFactor);
            dropAnimation.Update(timeFactor);
            lsAnimation.Update(timeFactor);

            spawnSmoke.Update(timeFactor);

            // Once the drop finishes, velocity.X falls by 500 per unit of timeFactor, so the net
            // horizontal speed 500 + velocity.X reaches zero after one unit and turns negative
            // after that.
            if (dropAnimation.Done)
                velocity.X -= 500f*timeFactor;
            // Y comes from spawnY plus the drop value rather than from curPos, so vertical motion
            // follows the drop curve alone.
            return new Vector2(curPos.X + timeFactor*500f
                                + velocity.X*timeFactor, spawnY
                                + dropAnimation.Value);
        }

        private Vector2 velocity = new Vector2(0f, 0f);

        protected override void DrawEx(SpriteBatch spriteBatch, Camera cam)
        {
            if (Sparks)
                sparkAnimation.Draw(spriteBatch, Position - cam.Position);
            lsAnimation.Draw(spriteBatch, Position
                + new Vector2(0f, -100f) - cam.Position);
        }
    }
}
