/*
 * An obstacle zombie that walks leftwards, shows an X button hint, and bursts into body parts with
 * a camera shake and a splat sound when killed or when it hits something. Its ObjectType is
 * RightZombie rather than Obstacle, so lookups by the Obstacle type do not return it. The special
 * flag picks the alternate sprite set and is passed on to the body-part effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using Microsoft.Xna.Framework.Audio;

namespace run.Ingame
{
    class RightZombie : Obstacle
    {
        private readonly bool isSpecial;

        private readonly Animation buttonXAnimation;

        private readonly SoundEffect splatSound;

        public override ObjectType ObjectType
        {
            get { return ObjectType.RightZombie; }
        }

        public RightZombie(IngameState parent, float posX, float groundY, ContentManager content, bool special)
            : base(parent, posX, groundY, loadAnimation(content, special), content)
        {
            isSpecial = special;
            buttonXAnimation = new Animation(content, 0.2f, 0f, true, new string[] { "x1", "x2" });
            splatSound = content.Load<SoundEffect>("splat");
        }

        /// <summary>
        /// Frames are listed from 6 down to 1 in both sets, and only the suffix of the names
        /// differs between them.
        /// </summary>
        private static Animation loadAnimation(ContentManager content, bool special)
        {
            if (special == false)
            {
                return new Animation(
                    content,
                    0.1f,
                    GameRandom.GetFloat(0.1f),
                    true,
                    "rightzombie6",
                    "rightzombie5",
                    "rightzombie4",
                    "rightzombie3",
                    "rightzombie2",
                    "rightzombie1");
            }
            else
            {
                return new Animation(
                    content,
                    0.1f,
                    GameRandom.GetFloat(0.1f),
                    true,
                    "rightzombie6_special",
                    "rightzombie5_special",
                    "rightzombie4_special",
                    "rightzombie3_special",
                    "rightzombie2_special",
                    "rightzombie1_special");
            }
        }

        private void playDeathEffect()
        {
            Parent.CreateAttackingZombieParts(Position, isSpecial);
            Parent.ShakeCam();

            if (Parent.MuteSounds == false)
            {
                splatSound.Play();
            }
        }

        /// <summary>
        /// Kill marks the zombie disposable itself, whereas CreateExplosion relies on Obstacle's
        /// Update or BlowUp to do that. Both play the same effect.
        /// </summary>
        public void Kill()
        {
            playDeathEffect();

            SetDisposable();
        }

        protected override void CreateExplosion()
        {
            playDeathEffect();
        }

        /// <summary>
        /// The reach is wider than Mine's: a player centred within 100 of the zombie's centre is
        /// hit. At 80 apart the player dies, while at 120 apart the hitboxes may overlap without
        /// effect.
        /// </summary>
        protected override Boolean CheckCollision(GameObject actor)
        {
            Player player = actor as Player;
            if (player == null)
            {
                return true;
            }

            float playerMid = player.HitBoxPosition.X + player.HitBoxSize.X / 2;
            float zombieMid = HitBoxPosition.X + HitBoxSize.X / 2;
            float distance = Math.Abs(playerMid - zombieMid);

            return distance < 100;
        }

        protected override Vector2 Move(Vector2 curPos, float timeFactor, float eyeCandyTimeFactor)
        {
            buttonXAnimation.Update(timeFactor);
            // Moves 100 left per unit of eyeCandyTimeFactor rather than gameplay time, while the
            // hint animation above uses the gameplay factor.
            return curPos - new Vector2(100, 0) * eyeCandyTimeFactor;
        }

        protected override void DrawEx(SpriteBatch spriteBatch, Camera cam)
        {
            buttonXAnimation.Draw(spriteBatch, Position + new Vector2(60, -100) - cam.Position);
        }
    }
}
