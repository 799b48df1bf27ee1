/*
 * A particle that either falls as spinning debris or drifts and fades as smoke, depending on its
 * ParticleType. Callers create it active, call Update each frame with separate gameplay and
 * eye-candy time factors, and call Draw to place it relative to the camera. Active turns false
 * when debris falls below the view or the smoke's lifetime runs out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using run.Animations;
using run.Fades;

namespace run.Ingame
{
	struct Particle
	{
		public bool Active;
		readonly ParticleType particleType;
		readonly Animation anim;
		Vector2 position;
		float rotation;
		float rotationSpeed;
		Vector2 velocity;
		float alpha;
		float ttl;
		Fader fader;

		/// <summary>
		/// Builds a two-frame animation from one name: "smoke" becomes "smoke1" and "smoke2".
		/// </summary>
		public Particle(Vector2 position, Vector2 velocity, ParticleType particleType, string anim, ContentManager content)
			: this(position, velocity, particleType, new[] { anim + "1", anim + "2" }, content)
		{ }

		public Particle(Vector2 position, Vector2 velocity, ParticleType particleType, string[] anim, ContentManager content)
		{
			Active = true;
			rotation = 0;
			this.particleType = particleType;
			this.anim = new Animation(content, 0.3f, 0, true, anim);
			this.position = position;
			this.velocity = velocity;
			rotationSpeed = 0.5f + GameRandom.GetFloat();
			ttl = 1.5f;
			alpha = 0;
			fader = new Fader(1.5f, 1.3f, 0.8f, 0);
		}

		public void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
		{
			if (particleType == ParticleType.Debris)
				updateDebris(gameplayTimeFactor, eyeCandyTimeFactor, cam);
			else
				updateSmoke(gameplayTimeFactor, eyeCandyTimeFactor, cam);
		}

		void updateDebris(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
		{
			// Gravity adds 3000 per unit of gameplay time to the vertical speed; horizontal
			// movement uses the gameplay factor and vertical movement the eye-candy factor.
			velocity.Y += 3000 * gameplayTimeFactor;

			position += new Vector2(velocity.X * gameplayTimeFactor, velocity.Y * eyeCandyTimeFactor);
			rotation += velocity.X * rotationSpeed * 0.015f * eyeCandyTimeFactor;
			anim.Update(eyeCandyTimeFactor);
			// Debris stays active until it is more than 720 below the camera position: with camera
			// Y at 100, it deactivates once its Y passes 820.
			Active = position.Y <= cam.Position.Y + 720;
		}

		void updateSmoke(float gameplayTimeFactor, float eyeCandyTimeFactor, Camera cam)
		{
			// Alpha is read before ttl shrinks, so it follows the remaining lifetime from 1.5 down
			// to 0.
			alpha = fader.GetAlpha(ttl);
			position += velocity * gameplayTimeFactor;
			anim.Update(eyeCandyTimeFactor);
			ttl -= gameplayTimeFactor;
			Active = ttl > 0;
		}

		public void Draw(SpriteBatch spriteBatch, Camera cam)
		{
			if (particleType == ParticleType.Debris)
				drawDebris(spriteBatch, cam);
			else
				drawSmoke(spriteBatch, cam);
		}

		void drawDebris(SpriteBatch spriteBatch, Camera cam)
		{
			anim.Draw(spriteBatch, position - cam.Position, 1, rotation);
		}

		void drawSmoke(SpriteBatch spriteBatch, Camera cam)
		{
			anim.Draw(spriteBatch, position - cam.Position, alpha, 0);
		}
	}
}
