/*
 * A flying power-up that follows the camera, descends into view, bobs, spawns stars and blows up
 * every Obstacle and RightZombie its tall hitbox touches, then rises away and reports when it is
 * gone. The constructor wires all phases into tweenings and timers through callbacks, and Update
 * only advances them and runs the collision checks. The vertical position is the sum of two
 * swappable Tweening1D values, posY and floating, and callbacks replace both as the phases change.
 * onAboutToDisappear fires before the ascent begins, and onDone fires when the ascent ends, right
 * after Disposable turns true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using run.Animations;
using run.Tweenings;

namespace run.Ingame
{
    class MelletecPup : GameObject
    {
        private Camera cam;

        private float posX;
        private Tweening1D posY;

        private Tweening1D floating;

        private Animation anim;

        private Regularly spawnStars;

        private TimeOut leave;

        private bool disposable = false;
        public override Boolean Disposable
        {
            get { return disposable; }
        }

        public override Vector2 HitBoxPosition
        {
            get { return Position + new Vector2(0, -100); }
        }

        public override Vector2 HitBoxSize
        {
            // The box starts 100 above Position and is padded by 1000 in height, so it reaches far
            // below the pup and catches obstacles on the ground beneath it.
            get { return new Vector2(anim.CurrentFrame.Width - 50, anim.CurrentFrame.Height + 1000); }
        }

        TimeOut beforeDisappear;

        public override ObjectType ObjectType
        {
            get { return ObjectType.MelletecPup; }
        }

        public MelletecPup(IngameState parent, ContentManager content, Camera cam, System.Action onAboutToDisappear, System.Action onDone)
            : base(parent, content)
        {
            this.cam = cam;
            anim = new Animation(content, 0.3f, 0f, true, "melletec_pup1", "melletec_pup2");

            Linear descend = new Linear(500, -100, 430);
            descend.OnDone += delegate
            {
                floating = new Floating(40, 5);
            };
            posY = descend;

            // Set to a zero Floating so that Position can read floating before the descent's
            // OnDone installs the bobbing one.
            floating = new Floating(0, 0);

            spawnStars = new Regularly(0.1f);
            spawnStars.Triggered += delegate()
            {
                Parent.CreateStar(Position + new Vector2(50, 30));
            };

            // Fires onAboutToDisappear 2 units of gameplay time before leave starts the ascent.
            beforeDisappear = new TimeOut(14f, onAboutToDisappear);

            leave = new TimeOut(16f, delegate()
            {
                // Both end values are the current offset, so the bob holds where it stands while
                // posY carries the pup upwards.
                floating = new Linear(0, floating.Value, floating.Value);

                Linear ascend = new Linear(300, posY.Value, -100);
                ascend.OnDone += delegate()
                {
                    disposable = true;
                    onDone.Invoke();
                };
                posY = ascend;
            });

            posX = cam.Position.X + 550;
        }

        /// <summary>
        /// Y is relative to the camera, so the pup keeps its screen height while the camera moves
        /// vertically.
        /// </summary>
        private Vector2 Position
        {
            get { return new Vector2(posX, cam.Position.Y + posY.Value + floating.Value); }
        }

        public override void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
        {
            // While the player is alive the pup stays 550 to the right of the camera's X. After
            // death it drifts right at 500 per time unit instead.
            if (Parent.PlayerAlive == true)
            {
                posX = cam.Position.X + 550;
            }
            else
            {
                posX += 500 * gameplayTimeFactor;
            }

            posY.Update(gameplayTimeFactor);
            anim.Update(eyeCandyTimeFactor);
            floating.Update(gameplayTimeFactor);

            spawnStars.Update(gameplayTimeFactor);

            leave.Update(gameplayTimeFactor);
            beforeDisappear.Update(gameplayTimeFactor);

            checkCollision(ObjectType.Obstacle);
            checkCollision(ObjectType.RightZombie);
        }

        /// <summary>
        /// Each found object is cast to Obstacle. RightZombie derives from Obstacle, so both
        /// queried types pass the cast. BlowUp creates the explosion and marks the object
        /// disposable.
        /// </summary>
        private void checkCollision(ObjectType type)
        {
            foreach (GameObject gameObject in Parent.GetObjectsByType(type))
            {
                Obstacle obstacle = gameObject as Obstacle;
                if (obstacle.DoesCollide(this) == true)
                {
                    obstacle.BlowUp();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Camera cam)
        {
            anim.Draw(spriteBatch, Position - cam.Position);
        }
    }
}
