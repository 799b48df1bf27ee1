/*
 * A one-dimensional tweening that climbs from 0 at a constant speed to a border, swings once past
 * it, and settles at the border minus the amplitude, firing OnDone once.
 */
using System;

namespace run.Tweenings
{
    class Drop : Tweening1D
    {
        private enum DropState
        {
            Drop,
            Spring,
            Done,
        }

        private float speed;
        private float yBorder;
        private float sinAmplitude;

        private float sinValue;

        private DropState state = DropState.Drop;

        private float value;
        public override float Value
        {
            get { return value; }
        }

        public event TweeningDoneCallback OnDone = delegate { };

        public virtual bool Done
        {
            get { return state == DropState.Done; }
        }

        public Drop(float speed, float yBorder, float sinAmplitude)
        {
            this.speed = speed;
            this.yBorder = yBorder;
            this.sinAmplitude = sinAmplitude;
        }

        /// <summary>
        /// Both checks run in order, so the frame that ends the spring already writes the settled
        /// value.
        /// </summary>
        public override void Update(float timeFactor)
        {
            if (state != DropState.Done)
            {
                animate(timeFactor);
            }
            if (state == DropState.Done)
            {
                value = yBorder - sinAmplitude;
            }
        }

        private void animate(float timeFactor)
        {
            if (state == DropState.Drop)
            {
                value += speed * timeFactor;

                if (Value >= yBorder)
                {
                    state = DropState.Spring;
                }
            }
            if (state == DropState.Spring)
            {
                // The sine goes 0, 1, 0, -1 as sinValue reaches 3π/2, so the value overshoots by
                // the amplitude, returns, and ends at yBorder minus the amplitude. With speed 1500
                // and timeFactor 1/60, sinValue grows 0.75 per frame, so the spring lasts about 7
                // frames.
                value = yBorder + (float)Math.Sin(sinValue) * sinAmplitude;
                sinValue += timeFactor * speed * 0.03f;

                if (sinValue >= (3.0f / 2.0f) * (float)Math.PI)
                {
                    state = DropState.Done;
                    OnDone();
                }
            }
        }
    }
}
