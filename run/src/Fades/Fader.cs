/*
 * Combines a fade-in and a fade-out over one running state value and returns the product of their
 * alphas. The fade-out Fade gets its end and start swapped, so it runs in the opposite direction.
 */
namespace run.Fades
{
    struct Fader
    {
        Fade fadeIn;
        Fade fadeOut;

        public Fader(float fadeInStart, float fadeInEnd, float fadeOutStart, float fadeOutEnd)
        {
            fadeIn = new Fade(fadeInStart, fadeInEnd);
            fadeOut = new Fade(fadeOutEnd, fadeOutStart);
        }

        public float GetAlpha(float curState)
        {
            float fadeInAlpha = fadeIn.GetAlpha(curState);
            float fadeOutAlpha = fadeOut.GetAlpha(curState);

            return fadeInAlpha * fadeOutAlpha;
        }
    }
}
