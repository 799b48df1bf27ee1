/*
 * A blast object that, on its first update only, shakes the camera and kills every zombie whose
 * hit box overlaps its own. The constructor picks a two-frame animation by type and shifts the
 * given point into a top-left draw position. The hit box uses that position and the current
 * frame's size. Time to live counts down with gameplay time, while the animation advances with
 * eye-candy time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;

namespace run.Ingame {
    /// <summary>
    /// Short lived blast: shakes the camera and kills the zombies it covers once, and can be
    /// disposed once its 0.3 time to live has run out.
    /// </summary>
    internal class Explosion : GameObject {

        public enum ExplosionType {
            Mine,
            Missile
        }

        public override ObjectType ObjectType { get { return ObjectType.Explosion; } }
        /// <summary>
        /// Disposal follows ttl, which shrinks by the gameplay factor, not by the animation's own
        /// time factor.
        /// </summary>
        public override bool Disposable { get { return ttl <= 0f; } }
        public override Vector2 HitBoxPosition { get { return position; } }
        /// <summary>
        /// The size follows whichever frame is current, so the hit box changes if the two frames
        /// differ in size.
        /// </summary>
        public override Vector2 HitBoxSize {
            get { return new Vector2(anim.CurrentFrame.Width, anim.CurrentFrame.Height); }
        }


        private readonly Vector2 position;
        private readonly Animation anim;
        private float ttl;
        private bool killedStuff;

        public Explosion(IngameState parent, ExplosionType type, Vector2 position, ContentManager content)
            : base(parent, content) {
            switch (type) {
                case ExplosionType.Mine:
                    anim = new Animation(content, 0.3f, 0f, true,
                        "mine_explosion1",
                        "mine_explosion2");
                    // Centres the frame horizontally on the point and puts its bottom edge 40
                    // below it. For example, a 100x80 frame at (500,300) gets its top-left at
                    // (450,260) and its bottom at 340.
                    var offs = new Vector2(anim.CurrentFrame.Width / 2f, anim.CurrentFrame.Height - 40);
                    this.position = position - offs;
                    break;

                case ExplosionType.Missile:
                    anim = new Animation(content, 0.3f, 0f, true,
                        "missile_explosion1",
                        "missile_explosion2");
                    // Centres horizontally and puts the frame's vertical centre 20 below the
                    // point. For example, an 80-high frame at y 300 gets its top at 280.
                    this.position = position - new Vector2(
                        anim.CurrentFrame.Width / 2f,
                        anim.CurrentFrame.Height / 2f - 20);
                    break;

                default:
                    // Only the two enum members can construct an explosion; any other value
                    // throws.
                    throw new System.Exception("fail");
            }
            // With a gameplay factor of 0.016 per update, ttl reaches zero after 19 updates (0.3 /
            // 0.016 = 18.75).
            ttl = 0.3f;
        }

        public override void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam) {
            ttl -= gameplayTimeFactor;
            anim.Update(eyeCandyTimeFactor);
            // The flag makes the shake and the kill happen on the first update only, not on every
            // frame.
            if (!killedStuff) {
                Parent.ShakeCam();
                killStuff();
                killedStuff = true;
            }
        }

        private void killStuff() {
            // kill a bit of surroundings
            var zombies = Parent.GetObjectsByType(ObjectType.Zombie);

            foreach (var zombie in zombies) {
                // The cast assumes every object returned for ObjectType.Zombie is an Actor.
                if (DoesCollide(zombie)) {
                    ((Actor)zombie).Kill();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Camera cam) {
            anim.Draw(spriteBatch, position - cam.Position);
        }
    }
}
