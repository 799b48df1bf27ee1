/*
 * Base for ground hazards that rest on a floor line, move by a subclass rule each frame, and
 * explode when they touch a zombie or the player. Update runs UpdateEx, then Move, then the
 * off-screen and collision checks. Subclasses narrow hits through CheckCollision and draw extras
 * through DrawEx after the main animation. An obstacle becomes disposable when it scrolls fully
 * past the camera's left edge, when it hits something, or when BlowUp is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;
using System.Collections.Generic;

namespace run.Ingame
{
    abstract class Obstacle : GameObject
    {
        public override Vector2 HitBoxPosition
        {
            get { return position; }
        }

        public override Vector2 HitBoxSize
        {
            get { return new Vector2(anim.CurrentFrame.Width, anim.CurrentFrame.Height); }
        }

        private readonly float groundY;

        private readonly Animation anim;

        private Vector2 position;

        private Boolean disposable = false;
        public override Boolean Disposable
        {
            get { return disposable; }
        }

        public override ObjectType ObjectType
        {
            get { return ObjectType.Obstacle; }
        }

        protected abstract Vector2 Move(Vector2 curPos, float timeFactor, float eyeCandyTimeFactor);

        protected Vector2 Position
        {
            get { return position; }
        }

        protected Obstacle(IngameState parent, float posX, float groundY, Animation anim, ContentManager content)
            : base(parent, content)
        {
            this.anim = anim;
            this.groundY = groundY;

            position.X = posX;
            // Sets the top to groundY minus the first frame's height, so the bottom rests on the
            // ground; for example, groundY 600 and a 120-high frame give Y 480.
            position.Y = this.groundY - this.anim.CurrentFrame.Height;
        }

        public override void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
        {
            UpdateEx(gameplayTimeFactor, eyeCandyTimeFactor);

            position = Move(position, gameplayTimeFactor, eyeCandyTimeFactor);

            // The obstacle becomes disposable once its right edge, X plus the frame width, lies
            // left of the camera's X.
            if (position.X + anim.CurrentFrame.Width < cam.Position.X)
            {
                disposable = true;
            }

            anim.Update(eyeCandyTimeFactor);

            bool createExplosion = false;

            List<GameObject> zombies = Parent.GetObjectsByType(ObjectType.Zombie);
            foreach (GameObject zombie in zombies)
            {
                // DoesCollide tests hitbox overlap, and CheckCollision then lets the subclass
                // narrow the hit.
                if (DoesCollide(zombie) == true && CheckCollision(zombie) == true)
                {
                    disposable = true;
                    createExplosion = true;

                    (zombie as Zombie).Kill();
                }
            }

            {
                foreach (GameObject go in Parent.GetObjectsByType(ObjectType.Player))
                {
                    if (DoesCollide(go) && CheckCollision(go))
                    {
                        disposable = true;
                        createExplosion = true;

                        Player p = go as Player;
                        // An invincible player still destroys the obstacle but neither dies nor
                        // fails the run.
                        if (!p.IsInvincible)
                        {
                            p.Kill();
                            Parent.Fail();
                        }
                    }
                }
            }

            // An explosion is made at most once per Update, however many actors were hit.
            if (createExplosion == true)
            {
                CreateExplosion();
            }
        }

        protected virtual void UpdateEx(float gameplayTimeFactor, float eyeCandyTimeFactor)
        {
        }

        protected virtual Boolean CheckCollision(GameObject actor)
        {
            return true;
        }

        public override void Draw(SpriteBatch spriteBatch, Camera cam)
        {
            anim.Draw(spriteBatch, position - cam.Position);

            DrawEx(spriteBatch, cam);
        }

        protected virtual void DrawEx(SpriteBatch spriteBatch, Camera cam)
        { }

        protected void SetDisposable()
        {
            disposable = true;
        }

        protected abstract void CreateExplosion();

        /// <summary>
        /// Lets other objects destroy this one from outside. Unlike a collision, it kills no one.
        /// </summary>
        public void BlowUp()
        {
            CreateExplosion();
            disposable = true;
        }
    }
}
