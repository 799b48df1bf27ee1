/*
 * A button hint whose vertical offset comes from two Drop tweens, one for entering and one for
 * leaving. GetOffset adds 150 minus the enter value plus the leave value to the base position.
 * Enter and Leave each replace both tweens at once, and the entering and leaving flags keep a
 * repeated call from restarting a move already under way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using run.Tweenings;

namespace run
{
    class DropButtonHint : ButtonHint
    {
        Drop enter;
        Drop leave;
        bool entering;
        bool leaving;

        public DropButtonHint(ContentManager content, string textPath, string buttonPath, bool left)
            : base(content, textPath, buttonPath, left ? new Vector2(50, 600) : new Vector2(850, 600))
        {
            enter = new Drop(0, 0, 0);
            leave = new Drop(0, 0, 0);
        }

        protected override void UpdateEx(float timeFactor)
        {
            enter.Update(timeFactor);
            leave.Update(timeFactor);
        }

        protected override Vector2 GetOffset()
        {
            return new Vector2(0, 150 - enter.Value + leave.Value);
        }

        public override void Enter()
        {
            // A second Enter while still entering returns here, so the running drop keeps its
            // progress; Leave clears this flag, so after a Leave, Enter works again.
            if (entering)
                return;

            entering = true;
            leaving = false;

            enter = new Drop(300, 150, 10);
            leave = new EmptyDrop(0);
        }

        public override void Leave()
        {
            if (leaving)
                return;

            entering = false;
            leaving = true;

            enter = new EmptyDrop(150);
            leave = new Drop(300, 150, 10);
        }
    }
}
