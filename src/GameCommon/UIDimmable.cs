using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// Darkens a Graphic: dimAmount 0 shows its own colour, 1 shows black; alpha is kept.
	/// </summary>
	public class UIDimmable : MonoBehaviour {
		public Graphic graphic;

		private float amount;
		private Color? undimmedColour;

		public float dimAmount {
			get { return amount; }
			set {
				amount = Mathf.Clamp01(value);
				if (graphic == null) {
					graphic = GetComponent<Graphic>();
				}
				if (undimmedColour == null) {
					undimmedColour = graphic.color;
				}
				Color c = undimmedColour.Value;
				float k = 1f - amount;
				graphic.color = new Color(c.r * k, c.g * k, c.b * k, graphic.color.a);
			}
		}
	}
}
