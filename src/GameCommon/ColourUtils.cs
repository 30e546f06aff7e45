using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	public static class ColourUtils {
		/// <summary>
		/// Sets the graphic's alpha, keeping its colour.
		/// </summary>
		public static void ChangeAlpha(this Graphic graphic, float alpha) {
			graphic.color = graphic.color.ChangeAlpha(alpha);
		}

		/// <summary>
		/// The colour with the given alpha.
		/// </summary>
		public static Color ChangeAlpha(this Color colour, float alpha) {
			return new Color(colour.r, colour.g, colour.b, alpha);
		}

		/// <summary>
		/// "#RRGGBBAA", as rich text colour tags take it.
		/// </summary>
		public static string ColourToHex(Color colour) {
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(colour.r), ToByte(colour.g), ToByte(colour.b), ToByte(colour.a));
		}

		private static int ToByte(float channel) {
			return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
		}
	}
}
