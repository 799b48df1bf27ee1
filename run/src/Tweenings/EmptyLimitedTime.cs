/*
 * A tweening whose value never changes and which fires OnDone once after the given time has run
 * down.
 */
using System;

namespace run.Tweenings
{
    class EmptyLimitedTime : Tweening1D
    {
        private readonly float val;
        private float curTime;

        private Boolean done = false;

        public override float Value
        {
            get { return val; }
        }

        public event System.Action OnDone = delegate { };

        public EmptyLimitedTime(float val, float time, System.Action onDone)
            : this(val, time)
        {
            OnDone += onDone;
        }

        public EmptyLimitedTime(float val, float time)
        {
            this.val = val;
            curTime = time;
        }

        public override void Update(float timeFactor)
        {
            curTime -= timeFactor;
            // The done flag stops OnDone from firing again as curTime keeps falling; for example,
            // a time of 2 with updates of 0.5 fires on the fourth update.
            if (curTime <= 0.0f && !done)
            {
                done = true;
                OnDone();
            }
        }
    }
}
