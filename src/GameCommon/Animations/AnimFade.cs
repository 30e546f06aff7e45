using System.Collections;
using UnityEngine;

namespace GameCommon.Animations {
	/// <summary>
	/// Fades a CanvasGroup (its own by default) from fromAlpha to toAlpha over duration seconds:
	/// 0 to 1 fades a dialog in, 1 to 0 fades it out.
	/// </summary>
	public class AnimFade : AnimBase {
		public CanvasGroup canvasGroup;
		public float fromAlpha = 0f;
		public float toAlpha = 1f;
		public float duration = 0.25f;

		public override IEnumerator Animate(bool forward) {
			if (canvasGroup == null) {
				canvasGroup = GetComponent<CanvasGroup>();
			}
			float start = forward ? fromAlpha : toAlpha;
			float end = forward ? toAlpha : fromAlpha;
			foreach (float t in LerpUtils.LerpOverTime(duration)) {
				canvasGroup.alpha = Mathf.Lerp(start, end, t);
				yield return null;
			}
		}
	}
}
