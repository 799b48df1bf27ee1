/*
 * Holds two FloatingBetween values, one per axis, built from the matching components of min, max
 * and speed and advanced together by Update; Value combines their current values into a vector.
 */
using Microsoft.Xna.Framework;

namespace run.Tweenings
{
    class FloatingVector2Between
    {
        readonly FloatingBetween floatX;
        readonly FloatingBetween floatY;

        public Vector2 Value
        {
            get { return new Vector2(floatX.Value, floatY.Value); }
        }

        public FloatingVector2Between(Vector2 min, Vector2 max, Vector2 speed)
        {
            floatX = new FloatingBetween(min.X, max.X, speed.X);
            floatY = new FloatingBetween(min.Y, max.Y, speed.Y);
        }

        public void Update(float timeFactor)
        {
            floatX.Update(timeFactor);
            floatY.Update(timeFactor);
        }
    }
}
