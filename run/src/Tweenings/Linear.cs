/*
 * Moves a value at constant speed toward a target, clamps it there on arrival and runs the done
 * callback once.
 */
using System;

namespace run.Tweenings
{
	class Linear : Tweening1D
	{
		public event Action OnDone = () => { };
		readonly float speed;
		float value;
		public override float Value { get { return value; } }
		public float To { get; private set; }
		public bool Done { get { return Value == To; } }

		public Linear(float speed, float to)
			: this(speed, 0, to, () => { })
		{ }

		public Linear(float speed, float from, float to)
			: this(speed, from, to, () => { })
		{ }

		public Linear(float speed, float from, float to, Action onDone)
		{
			value = from;
			To = to;
			// The sign of speed comes from the direction, so callers may pass either sign.
			this.speed = from <= to ? Math.Abs(speed) : -Math.Abs(speed);
			OnDone = onDone;
		}

		public override void Update(float timeFactor)
		{
			if (value != To)
			{
				bool before = Value < To;
				value += speed * timeFactor;
				bool now = Value < To;

				// Arrival is detected when the value crosses To: a step from 0.9 to 1.1 with To at
				// 1 clamps to 1.
				if (before != now)
				{
					value = To;
					if (OnDone != null)
					{
						OnDone();
						OnDone = null;
					}
				}
			}
		}
	}
}
