/*
 * Crossfades between two textures: the second is drawn opaque and the first over it with alpha 1 -
 * Fade, so Fade 0 shows only the first and 1 only the second. Each fade method replaces the Linear
 * tween and passes in the current Fade value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Tweenings;

namespace run.Menus
{
	class Artwork
	{
		private const float Speed = 1.0f;

		private readonly Texture2D tex1, tex2;
		
		private Linear fade;

		public float Fade { get { return fade.Value; } }
		
		public Artwork(ContentManager content, string tex1, string tex2)
		{
			this.tex1 = content.Load<Texture2D>(tex1);
			this.tex2 = content.Load<Texture2D>(tex2);
			fade = new Linear(0.0f, 0.0f);
		}

		public void Update(float timeFactor)
		{
			fade.Update(timeFactor);
		}

		public void FadeToFirst()
		{
			fade = new Linear(-1.0f, fade.Value, 0.0f);
		}

		public void FadeToSecond()
		{
			fade = new Linear(1.0f, fade.Value, 1.0f);
		}

		public void JumpToSecond()
		{
			fade = new Linear(0.0f, 1.0f, 1.0f);
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position, float scale)
		{
			// Both textures scale around the centre of tex1, and adding origin to position keeps
			// position as the top-left corner at scale 1.
			Vector2 origin = new Vector2(tex1.Width, tex1.Height) / 2;

			spriteBatch.Draw(tex2, position + origin, null, Color.White, 0.0f, origin, scale, SpriteEffects.None, 1.0f);

			Color col = new Color(1, 1, 1, 1 - fade.Value);
			spriteBatch.Draw(tex1, position + origin, null, col, 0.0f, origin, scale, SpriteEffects.None, 1.0f);
		}
	}
}
