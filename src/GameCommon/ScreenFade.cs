using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// A full-screen Graphic (usually black) that covers the scene: FadeIn reveals the scene and
	/// FadeOut covers it again.
	/// </summary>
	public class ScreenFade : MonoBehaviour {
		public Graphic fadeGraphic;
		public float fadeSeconds = 1f;

		/// <summary>
		/// Fades the cover from opaque to clear, then disables it.
		/// </summary>
		public IEnumerator FadeIn() {
			Graphic cover = Cover();
			cover.enabled = true;
			foreach (float t in LerpUtils.LerpOverTime(fadeSeconds)) {
				cover.ChangeAlpha(1f - t);
				yield return null;
			}
			cover.enabled = false;
		}

		/// <summary>
		/// Enables the cover and fades it from clear to opaque.
		/// </summary>
		public IEnumerator FadeOut() {
			Graphic cover = Cover();
			cover.enabled = true;
			foreach (float t in LerpUtils.LerpOverTime(fadeSeconds)) {
				cover.ChangeAlpha(t);
				yield return null;
			}
		}

		private Graphic Cover() {
			if (fadeGraphic == null) {
				fadeGraphic = GetComponent<Graphic>();
			}
			return fadeGraphic;
		}
	}
}
