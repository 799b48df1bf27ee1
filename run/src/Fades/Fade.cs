/*
 * Maps a state value linearly onto an alpha clamped to 0..1 between two thresholds; with
 * thresholds 2 and 4, state 3 gives 0.5.
 */
using Microsoft.Xna.Framework;

namespace run.Fades
{
	internal struct Fade
	{
		private readonly float zeroAlpha, maxAlpha;

		public Fade(float zeroAlpha, float maxAlpha)
		{
			this.zeroAlpha = zeroAlpha;
			this.maxAlpha = maxAlpha;
		}

		public float GetAlpha(float curState)
		{
			var result = (curState - zeroAlpha) / (maxAlpha - zeroAlpha);
			return MathHelper.Clamp(result, 0.0f, 1.0f);
		}
	}
}
