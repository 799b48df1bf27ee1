/*
 * Base for one-dimensional tweens: Update advances by a time factor, and Value reads the current
 * result.
 */
namespace run.Tweenings
{
    abstract class Tweening1D
    {
        public abstract float Value { get; }

        protected Tweening1D() { }

        public abstract void Update(float timeFactor);
    }
}
