/*
 * Pairs two independent Floating oscillators, one per axis, each with its own amplitude and speed;
 * both start at phase zero and Update advances them together.
 */
using Microsoft.Xna.Framework;

namespace run.Tweenings
{
    class FloatingVector2
    {
        Floating floatX;
        Floating floatY;

        public Vector2 Value
        {
            get { return new Vector2(floatX.Value, floatY.Value); }
        }

        public FloatingVector2(Vector2 amplitude, Vector2 speed)
        {
            floatX = new Floating(amplitude.X, speed.X);
            floatY = new Floating(amplitude.Y, speed.Y);
        }

        public void Update(float timeFactor)
        {
            floatX.Update(timeFactor);
            floatY.Update(timeFactor);
        }
    }
}
