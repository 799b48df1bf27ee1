/*
 * Moves a button hint anchored at (850, 600) up or down by an offset built from two Drop values.
 * Enter and Leave each replace both Drops, and UpdateEx advances both on every update.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using run.Tweenings;
using Microsoft.Xna.Framework.Content;

namespace run
{
	class LowerRightButtonHint : ButtonHint
	{
		Drop enter;
		Drop leave;

		/// <summary>
		/// These flags make a repeated Enter or Leave call do nothing, so a Drop already running is
		/// not restarted.
		/// </summary>
		bool entering, leaving;

		public LowerRightButtonHint(ContentManager content, string textPath, string buttonPath)
			: base(content, textPath, buttonPath, new Vector2(850f, 600f))
		{
			enter = new Drop(0f, 0f, 0f);
			leave = new Drop(0f, 0f, 0f);
		}

		protected override void UpdateEx(float timeFactor)
		{
			enter.Update(timeFactor);
			leave.Update(timeFactor);
		}

		protected override Vector2 GetOffset()
		{
			// The offset starts at 150, minus enter and plus leave. For example, enter 150 and
			// leave 0 give an offset of 0.
			return new Vector2(0f, 150f - enter.Value + leave.Value);
		}

		public override void Enter()
		{
			if (entering)
				return;

			entering = true;
			leaving = false;

			enter = new Drop(300f, 150f, 10f);
			leave = new EmptyDrop(0f);
		}
		public override void Leave()
		{
			if (leaving)
				return;

			entering = false;
			leaving = true;

			enter = new EmptyDrop(150f);
			leave = new Drop(300f, 150f, 10f);
		}
	}
}
