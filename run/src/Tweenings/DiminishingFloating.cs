/*
 * Scales the Floating value by the amplitude minus the Linear value; Update advances both tweens
 * together, each frame.
 */
using Microsoft.Xna.Framework;

namespace run.Tweenings
{
	class DiminishingFloating
	{
		private readonly float floatingAmplitude;
		private Floating floating;
		private Linear linear;

		public float Value { get { return floating.Value * (floatingAmplitude - linear.Value); } }

		public DiminishingFloating(float speed, float amplitude, float diminishingSpeed)
		{
			floatingAmplitude = amplitude;
			linear = new Linear(diminishingSpeed, amplitude);
			floating = new Floating(1.0f, speed);
		}

		public void Update(float timeFactor)
		{
			floating.Update(timeFactor);
			linear.Update(timeFactor);
		}
	}
}
