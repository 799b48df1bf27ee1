/*
 * A zombie that runs right with the camera, staying a random distance from it while a player
 * exists and looping back to the left edge once none does. Construction randomises the animation
 * speed, start frame, vertical placement and that distance. Killing it spawns debris at its
 * position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using run.Animations;

namespace run.Ingame
{
	class Zombie : Actor
	{
		private readonly Animation anim;
		private readonly float maxDist;

		public override ObjectType ObjectType { get { return ObjectType.Zombie; } }
		public override Vector2 HitBoxPosition { get { return Position; } }
		public override Vector2 HitBoxSize { get { return new Vector2(anim.CurrentFrame.Width, anim.CurrentFrame.Height); } }

		protected override float RunSpeed { get { return 600f; } }

		public Zombie(IngameState parent, float posX, float groundY, ContentManager content)
			: base(parent, content)
		{
			GroundY = groundY;

			float speed = 0.1f + GameRandom.GetFloat(0.02f);
			float start = GameRandom.GetFloat();

			anim = new Animation(content, speed, start, true,
				"zombie6", "zombie5", "zombie4",
				"zombie3", "zombie2", "zombie1"
				);

			// Placed the frame height plus 25 pixels above GroundY, then moved down by a random
			// amount from GameRandom.GetFloat(75f).
			Position = new Vector2(posX, GroundY - anim.CurrentFrame.Height - 25f + GameRandom.GetFloat(75f));

			maxDist = -20f + GameRandom.GetFloat(200f);
		}

		public override void Update(float gameplayTimeFactor, float eyeCandyTimeFactor, Controls controls, Camera cam)
		{
			// only move this far if the player is still alive
			float posX = Position.X + RunSpeed * gameplayTimeFactor;
			// With no Player object left, the zombie keeps running and is put back just left of
			// the camera once it passes 1280 pixels ahead of it.
			if (Parent.GetObjectsByType(ObjectType.Player).Count > 0)
			{
				if (posX > cam.Position.X + maxDist)
					posX = cam.Position.X + maxDist;
			}
			else
			{
				// reset position after zombie is off-screen
				if (posX > cam.Position.X + 1280f)
					posX = cam.Position.X - anim.CurrentFrame.Width;
			}

			Position = new Vector2(posX, Position.Y);

			anim.Update(gameplayTimeFactor);
		}

		public override void Draw(SpriteBatch spriteBatch, Camera cam)
		{
			anim.Draw(spriteBatch, Position - cam.Position);
		}

		public override void Kill()
		{
			Parent.CreateDebris(Position);
			base.Kill();
		}
	}
}
