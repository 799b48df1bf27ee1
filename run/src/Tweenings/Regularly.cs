/*
 * Raises Triggered once per interval of accumulated time. One long update can fire it several
 * times, and the remainder carries over.
 */
namespace run.Tweenings
{
	class Regularly
	{
		public delegate void RegularCallback();

		public event RegularCallback Triggered = () => { };
		readonly float interval;
		float curInterval;

		public Regularly(float interval)
		{
			this.interval = interval;
			curInterval = interval;
		}

		public void Update(float timeFactor)
		{
			curInterval -= timeFactor;
			while (curInterval <= 0)
			{
				Triggered();
				curInterval += interval;
			}
		}
	}
}
