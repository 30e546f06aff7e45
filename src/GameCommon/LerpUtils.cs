using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
	public static class LerpUtils {
		/// <summary>
		/// Yields the fraction of the given game time elapsed since the first value: 0 first, then
		/// one value per step (take one per frame), ending with exactly 1.
		/// </summary>
		public static IEnumerable<float> LerpOverTime(float seconds) {
			float start = Time.time;
			while (seconds > 0f) {
				float t = (Time.time - start) / seconds;
				if (t >= 1f) {
					break;
				}
				yield return t;
			}
			yield return 1f;
		}

		/// <summary>
		/// Cubic easing that is fast at both ends and flat at the middle: 0, 0.5 and 1 map to
		/// themselves.
		/// </summary>
		public static float CubicOutIn(float t) {
			float c = t - 0.5f;
			return 0.5f + 4f * c * c * c;
		}
	}
}
