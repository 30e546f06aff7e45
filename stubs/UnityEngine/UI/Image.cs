// Stand-in for Unity's UnityEngine.UI.Image (plain C#, no rendering).

namespace UnityEngine.UI {

	public class Image : MaskableGraphic {
		public enum Type { Simple, Sliced, Tiled, Filled }

		public Sprite sprite { get; set; }
		public Type type { get; set; } = Type.Simple;

		float fill = 1f;
		/// <summary>Shown part of a Filled image, clamped to 0..1.</summary>
		public float fillAmount {
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}

		/// <summary>Sizes the RectTransform to the sprite's pixel size.</summary>
		public void SetNativeSize() {
			if (sprite == null) return;
			rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}
}
