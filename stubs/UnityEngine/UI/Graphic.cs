// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic and CanvasRenderer alpha (plain C#, no rendering).
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine {

	/// <summary>Holds the cross-fade alpha of a Graphic (drawn alpha = color.a * GetAlpha()).</summary>
	public class CanvasRenderer {
		float alpha = 1f;

		public float GetAlpha() {
			return alpha;
		}

		public void SetAlpha(float alpha) {
			this.alpha = alpha;
		}
	}
}

namespace UnityEngine.UI {

	public abstract class Graphic : UIBehaviour {
		public Color color { get; set; } = Color.white;
		public CanvasRenderer canvasRenderer { get; } = new CanvasRenderer();
		/// <summary>The object's RectTransform (its Transform becomes one, as Graphic requires).</summary>
		public RectTransform rectTransform {
			get { return gameObject.AddComponent<RectTransform>(); }
		}

		Coroutine fade;

		/// <summary>Fades canvasRenderer's alpha to alpha over duration game seconds; at once when duration is 0 or the object is inactive.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
			if (fade != null) {
				StopCoroutine(fade);
				fade = null;
			}
			if (duration <= 0f || !gameObject.activeInHierarchy) {
				canvasRenderer.SetAlpha(alpha);
				return;
			}
			fade = StartCoroutine(Fade(alpha, duration));
		}

		IEnumerator Fade(float target, float duration) {
			float start = canvasRenderer.GetAlpha();
			float elapsed = 0f;
			while (elapsed < duration) {
				yield return null;
				elapsed += Time.deltaTime;
				canvasRenderer.SetAlpha(Mathf.Lerp(start, target, elapsed / duration));
			}
			fade = null;
		}
	}

	public abstract class MaskableGraphic : Graphic {}
}
