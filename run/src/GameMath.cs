/*
 * Shifts a negative remainder up by b, so for a positive divisor the result is not negative: -1 %
 * 5 gives -1, which becomes 4.
 */
namespace run 
{
    static class GameMath
    {
        public static float ProperModulo(float a, float b)
        {
            float mod = a % b;
            if (mod < 0f)
            {
                mod += b;
            }
            return mod;
        }

        public static int ProperModulo(int a, int b)
        {
            int mod = a % b;
            if (mod < 0)
            {
                mod += b;
            }
            return mod;
        }
	}
}
