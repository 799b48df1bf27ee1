/*
 * Moves a value back and forth along a sine wave between min and max, with speed as the change in
 * phase per unit of timeFactor.
 */
using System;

namespace run.Tweenings
{
    class FloatingBetween : Tweening1D
    {
        readonly float center;
        readonly float amplitude;
        readonly float speed;

        float sinValue;
        float value;
        public override float Value
        {
            get { return value; }
        }

        public FloatingBetween(float min, float max, float speed)
        {
            amplitude = (max - min) / 2f;
            center = min + amplitude;
            this.speed = speed;

            // Starting at -π/2 puts sin at -1, so motion begins at min. For example, min 2 and max
            // 6 give center 4 and amplitude 2.
            sinValue = -(float)Math.PI/2;
        }

        public override void Update(float timeFactor)
        {
            sinValue += speed*timeFactor;
            value = center + (float)(Math.Sin(sinValue) * amplitude);
        }
    }
}
