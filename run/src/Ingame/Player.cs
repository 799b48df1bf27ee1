/*
 * The running player. Each update moves it right at 500 units per gameplay time unit, applies
 * gravity and jump force, snaps it to the ground, and adds the run distance times a multiplier to
 * the score. Jump, slide and fire come from the keyboard or the gamepad. Firing kills right-side
 * zombies near the camera and turns missile sparks on, while sliding spawns smoke and changes the
 * hit box. The knight and multiplier bonuses share one timeout field, so starting a bonus replaces
 * any timeout still pending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using run.Animations;
using run.Tweenings;
using System;

namespace run.Ingame
{
    class Player : Actor
    {
        /// <summary>
        /// With JumpForce at -1000, a jump peaks after about 0.4 time units at about 200 units
        /// above the ground (1000² / (2 × 2500)).
        /// </summary>
        const float Gravity = 2500;
        const float JumpForce = -1000;

        readonly Animation animRun;
        readonly Animation animJump;
        readonly Animation animSlide;
        readonly Animation animShoot;
        readonly Animation animKnight;
        /// <summary>
        /// This is the origin for Distance, and its negative is the starting score.
        /// </summary>
        readonly int scoreOffset;

        Vector2 force;
        float slideDelay;
        Regularly spawnSmoke;
        FloatingVector2 slideFloat;

        float shootDelay;
        Regularly spawnShells;

        float jumpDelay;

        SoundEffect gunSound;

        bool knight;

        public override ObjectType ObjectType
        {
            get { return ObjectType.Player; }
        }

        public float Speed { get { return RunSpeed; } }
        /// <summary>
        /// A score still below zero, early in a run, is reported as 0.
        /// </summary>
        public int Score { get { return (int)Math.Max(0, score); } }

        public override Vector2 HitBoxPosition
        {
            get { return getHitBoxPosition(); }
        }

        public override Vector2 HitBoxSize
        {
            get { return getHitBoxSize(); }
        }

        protected override float RunSpeed
        {
            get { return 500; }
        }

        public float Distance
        {
            get
            {
                return Position.X - scoreOffset;
            }
        }

        /// <summary>
        /// Uses the height of the run animation's current frame, whichever pose is drawn.
        /// </summary>
        bool OnGround { get { return Position.Y + animRun.CurrentFrame.Height >= GroundY; } }
        Vector2 Size { get { return new Vector2(animRun.CurrentFrame.Width, animRun.CurrentFrame.Height); } }
        Vector2 BottomRight { get { return Position + Size; } }

        bool Sliding { get { return slideDelay > 0; } }
        bool Shooting { get { return shootDelay > 0; } }
        bool Jumping { get { return !OnGround; } }

        public bool ReleasedJumpKey { get; set; }
        public bool IsInvincible { get { return knight; } }

        float scoreFactor = 1;
        TimeOut bonusTimeout = TimeOut.Empty();
        float score;

        public Player(IngameState parent, float groundY, int scoreOffset, ContentManager content)
            : base(parent, content)
        {
            GroundY = groundY;
            this.scoreOffset = scoreOffset;

            animRun = new Animation(content, 0.15f, 0, true, "player_run1", "player_run2", "player_run3", "player_run4", "player_run5", "player_run6");
            animJump = new Animation(content, 0.3f, 0, true, "player_jump");
            animSlide = new Animation(content, 0.3f, 0, true, "player_slide");
            animShoot = new Animation(content, 0.15f, 0, true, "player_shoot1", "player_shoot2", "player_shoot3", "player_shoot4", "player_shoot5", "player_shoot6");
            animKnight = new Animation(content, 0.3f, 0, true, "knight1", "knight2");

            // Starts at X 550, standing on the ground.
            Position = new Vector2(550, GroundY - animRun.CurrentFrame.Height);
            slideFloat = new FloatingVector2(new Vector2(3, 0), new Vector2(30, 0));

            spawnShells = new Regularly(0.1f);
            spawnShells.Triggered += onSpawnShell;

            spawnSmoke = new Regularly(0.2f);
            spawnSmoke.Triggered += onSpawnSmoke;

            gunSound = content.Load<SoundEffect>("gun");

            // For example, with scoreOffset 1000, Score stays 0 until about 1000 units have been
            // run at a multiplier of 1.
            score = -scoreOffset;
        }

        void onSpawnShell()
        {
            Parent.CreateShell(Position + new Vector2(210, 20));
        }

        void onSpawnSmoke()
        {
            var randVector = new Vector2(GameRandom.GetFloat(10) - 5, GameRandom.GetFloat(20) - 10);

            var offsetVector = new Vector2(140, 220);

            Parent.CreateSmoke(Position + offsetVector + randVector, new Vector2(0, 0), "smoke1_");
        }

        public override  void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
        {
            // The run and shoot animations follow gameplay time; the others use eye-candy time.
            animRun.Update(gameplayTimeFactor);
            animJump.Update(eyeCandyTimeFactor);
            animSlide.Update(eyeCandyTimeFactor);
            animShoot.Update(gameplayTimeFactor);
            animKnight.Update(eyeCandyTimeFactor);

            slideFloat.Update(eyeCandyTimeFactor);

            bonusTimeout.Update(eyeCandyTimeFactor);

            Position += new Vector2(RunSpeed * gameplayTimeFactor, 0);

            // Gravity goes into the vertical velocity before the position moves, so the first
            // update of a jump already includes one gravity step.
            force.Y += Gravity * gameplayTimeFactor;

            Position += force * gameplayTimeFactor;

            if (BottomRight.Y > GroundY)
            {
                Position = new Vector2(Position.X, GroundY - Size.Y);
            }

            // The ground test runs again after the clamp: in the air the position stays as it is,
            // and on the ground Y is set exactly onto the ground line.
            if (Jumping)
            {
                Position = new Vector2(Position.X, Position.Y);
            }

            else
            {
                Position = new Vector2(Position.X, GroundY - Size.Y);
            }

            jumpDelay -= gameplayTimeFactor;

            // A multiplier of 4 makes one gameplay time unit add 2000 points instead of 500.
            score += RunSpeed * gameplayTimeFactor * scoreFactor;

            // Sliding counts down in gameplay time, while shooting counts down in eye-candy time.
            updateSliding(gameplayTimeFactor);
            updateShooting(eyeCandyTimeFactor, cam);

            // While the knight bonus is active, input is ignored, but the player still runs, falls
            // and scores.
            if (knight)
                return;

            if (isJumpKeyPressed(controls))
            {
                // ReleasedJumpKey turns true only on an update where the jump key is up, so
                // holding the key through a landing does not jump again.
                if (ReleasedJumpKey && OnGround && !Sliding)
                {
                    force.Y = JumpForce;
                    ReleasedJumpKey = false;
                }
            }
            else
            {
                ReleasedJumpKey = true;
            }

            if (isSlideKeyPressed(controls) && OnGround && !Sliding && !Shooting)
            {
                // A slide lasts 0.05 gameplay time units and can start only on the ground once the
                // previous slide and any shot have ended.
                slideDelay = 0.05f;
            }

            // Because firing needs !Shooting, a held fire key starts a new 0.1-unit shot each time
            // the previous one ends, and the sound plays each time unless sounds are muted.
            if (isFireKeyPressed(controls) && OnGround && !Sliding && !Shooting)
            {
                if (shootDelay <= 0 && !Parent.MuteSounds)
                {
                    gunSound.Play(0.3f, 0f, 0f);
                }

                shootDelay = 0.1f;
            }
        }

        void updateSliding(float timeFactor)
        {
            if (Sliding)
            {
                slideDelay -= timeFactor;
                spawnSmoke.Update(timeFactor);
            }
        }

        void updateShooting(float eyeCandyTimeFactor, Camera cam)
        {
            if (Shooting)
            {
                shootDelay -= eyeCandyTimeFactor;
                spawnShells.Update(eyeCandyTimeFactor);

                var zombies = Parent.GetObjectsByType(ObjectType.RightZombie);

                foreach (var obj in zombies)
                {
                    var zombie = obj as RightZombie;

                    // Each shooting update kills every RightZombie whose hit box X is less than
                    // 1050 units to the right of the camera.
                    if (zombie.HitBoxPosition.X < cam.Position.X + 1050)
                        zombie.Kill();
                }
            }

            // This runs on every update, so missile sparks switch off as soon as shooting ends.
            // Obstacle objects that are not Missile are skipped.
            var missiles = Parent.GetObjectsByType(ObjectType.Obstacle);

            foreach (var obj in missiles)
            {
                var missile = obj as Missile;

                if (missile != null)
                    missile.Sparks = Shooting;
            }
        }

        bool isJumpKeyPressed(Controls controls)
        {
            return controls.KeyboardState.IsKeyDown(Keys.Space) || controls.GamePadState.IsButtonDown(Buttons.A);
        }

        bool isSlideKeyPressed(Controls controls)
        {
            // Pushing the left thumbstick down past -0.2 counts as a slide.
            return controls.KeyboardState.IsKeyDown(Keys.Down) || controls.GamePadState.ThumbSticks.Left.Y < -0.2f;
        }

        bool isFireKeyPressed(Controls controls)
        {
            return controls.KeyboardState.IsKeyDown(Keys.LeftControl) || controls.GamePadState.IsButtonDown(Buttons.X);
        }

        public override  void Draw(SpriteBatch spriteBatch, Camera cam)
        {
            // Draw priority: knight, then slide, then jump, then shoot, then run.
            if (knight)
            {
                animKnight.Draw(spriteBatch, Position - cam.Position);
                return;
            }

            if (Sliding)
            {
                animSlide.Draw(spriteBatch, Position - cam.Position + slideFloat.Value);
            }

            else if (Jumping)
            {
                animJump.Draw(spriteBatch, Position - cam.Position);
            }

            else if (Shooting)
            {
                animShoot.Draw(spriteBatch, Position - cam.Position);
            }

            else
            {
                animRun.Draw(spriteBatch, Position - cam.Position);
            }
        }

        Vector2 getHitBoxPosition()
        {
            if (Sliding)
            {
                // While sliding, the hit box moves 30 units left and its top is 40 units above the
                // ground line.
                float x = Position.X-30;
                float y = GroundY - 40;
                
                return new Vector2(x, y);
            }

            return Position;
        }

        Vector2 getHitBoxSize()
        {
            // The size comes from the slide frame while sliding and from the run frame otherwise,
            // including during jumps and shots.
            if(Sliding)
                return new Vector2(animSlide.CurrentFrame.Width, animSlide.CurrentFrame.Height);

            return new Vector2(animRun.CurrentFrame.Width, animRun.CurrentFrame.Height);
        }

        public override void Kill()
        {
            // Debris appears at the current position before the base class handles the kill.
            Parent.CreatePlayerDebris(Position);
            
            base.Kill();
        }

        public void ActivateKnight(Action onAboutToEnd, Action onDone)
        {
            knight = true;

            // Knight mode lasts 4 eye-candy time units, then onAboutToEnd fires and a 1-unit
            // timeout takes over, so knight ends and onDone fires 5 units after activation.
            bonusTimeout = new TimeOut(4f, () =>
                {
                    onAboutToEnd.Invoke();

                    bonusTimeout = new TimeOut(1f, () =>
                            { knight = false; onDone.Invoke(); });
                });
        }

        public void ActivateMultiplier(Action onDone)
        {
            // The score multiplier is 4 for 10 eye-candy time units, then drops back to 1 before
            // onDone fires.
            scoreFactor = 4;

            bonusTimeout = new TimeOut(10,
                () => { scoreFactor = 1; onDone.Invoke(); });
        }
    }
}
