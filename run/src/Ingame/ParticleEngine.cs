/*
 * Keeps up to 100 particles in a fixed array and reuses any slot whose particle reports itself
 * inactive. Both CreateParticle overloads scan for the first such slot and drop the new particle
 * when every slot is active. Update and Draw visit active slots only and go in array order, so
 * particles in later slots are drawn on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace run.Ingame
{
    internal class ParticleEngine
    {
        private readonly ContentManager content;
        private readonly Particle[] particles;
        private const int MaxParticles = 100;

        public ParticleEngine(ContentManager content)
        {
            this.content = content;
            this.particles = new Particle[MaxParticles];
        }

        public void CreateParticle(ParticleType type, Vector2 position, Vector2 velocity, string anim)
        {
            int index;
            // The loop body is empty on purpose: the loop only leaves index at the first inactive
            // slot, or at 100 when there is none.
            for (index = 0; index < particles.Length && particles[index].Active; index++)
            {
            }
            if (index < particles.Length)
            {
                // Overwriting the slot replaces the finished particle outright; nothing else
                // refers to it through the engine.
                particles[index] = new Particle(position, velocity, type, anim, content);
            }
        }

        public void CreateParticle(ParticleType type, Vector2 position, Vector2 velocity, string[] anim)
        {
            int index;
            for (index = 0; index < particles.Length && particles[index].Active; index++)
            {
            }
            if (index < particles.Length)
            {
                particles[index] = new Particle(position, velocity, type, anim, content);
            }
        }

        public void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
        {
            // Inactive slots are skipped rather than removed, so the array size never changes.
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i].Active)
                {
                    particles[i].Update(gameplayTimeFactor, eyeCandyTimeFactor, cam);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Camera cam)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i].Active)
                {
                    particles[i].Draw(spriteBatch, cam);
                }
            }
        }
    }
}
