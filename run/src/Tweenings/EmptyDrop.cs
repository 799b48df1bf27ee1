/*
 * A Drop that is done from the start and always returns the constant it was built with.
 */
namespace run.Tweenings
{
	class EmptyDrop : Drop
	{
		readonly float val;
		public override float Value { get { return val; } }
		public override bool Done { get { return true; } }

		public EmptyDrop(float constVal)
			: base(0, 0, 0)
		{
			val = constVal;
		}

		public override void Update(float timeFactor)
		{ }
	}
}
