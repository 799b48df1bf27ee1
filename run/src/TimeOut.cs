/*
 * Counts a time down only while its condition holds, and runs the callback once when the time
 * reaches zero; Done turns true after that. For example, a time of 1 with steps of 0.4 fires on
 * the third Update.
 */
using System;

namespace run
{
	class TimeOut
	{
		private float curTime;
		private Action callback;
		private Func<bool> condition;

		public float TimeLeft { get { return curTime; } }

		public bool Done { get { return callback == null; } }

		public TimeOut(Func<bool> condition, float time, Action callback)
		{
			this.curTime = time;
			this.callback = callback;

			this.condition = condition;
		}

		public TimeOut(float time, Action callback)
			: this(() => true, time, callback)
		{
		}

		public void Update(float timeFactor)
		{
			if (!condition())
				return;

			curTime -= timeFactor;

			if (curTime <= 0.0f)
			{
				curTime = 0.0f;
				if (callback != null)
				{
					callback();
					callback = null;
				}
			}
		}

		public static TimeOut Empty()
		{
			return new TimeOut(0f, () => { });
		}
	}
}
