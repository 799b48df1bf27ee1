/*
 * Sine oscillation around zero: Update advances the phase by speed times the time factor, and
 * Value is sin(phase) times amplitude, so it starts at 0 and stays within plus or minus amplitude.
 */
using System;

namespace run.Tweenings
{
    class Floating : Tweening1D
    {
        readonly float amplitude;
        readonly float speed;
        float sinValue = 0;

        public override float Value
        {
            get { return (float)(Math.Sin(sinValue) * amplitude); }
        }

        public Floating(float amplitude, float speed)
        {
            this.amplitude = amplitude;
            this.speed = speed;
        }

        public override void Update(float timeFactor)
        {
            sinValue += speed * timeFactor;
        }
    }
}
