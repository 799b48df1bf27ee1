/*
 * Base for moving game objects that keep a position and a ground height; Kill only marks the actor
 * as disposable, which the Disposable override reports.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace run.Ingame
{
	abstract class Actor : GameObject
	{
		private bool disposable = false;

		protected abstract float RunSpeed { get; }

		protected float GroundY { get; set; }
		public Vector2 Position { get; protected set; }

		public override bool Disposable { get { return disposable; } }

		protected Actor(IngameState parent, ContentManager content)
			: base(parent, content)
		{
		}

		public virtual void Kill()
		{
			disposable = true;
		}
	}
}
