using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// While enabled, shows its Graphic in each of colors in turn, framesPerSecond colours a
	/// second, starting from the first; disabling leaves the last colour shown.
	/// </summary>
	public class UIAnimateGraphicColor : MonoBehaviour {
		public Color[] colors = { Color.red, Color.white };
		public float framesPerSecond = 2f;

		private Graphic graphic;
		private float startTime;

		public void OnEnable() {
			startTime = Time.time;
		}

		public void Update() {
			if (colors.Length == 0) {
				return;
			}
			if (graphic == null) {
				graphic = GetComponent<Graphic>();
			}
			int frame = Mathf.FloorToInt((Time.time - startTime) * framesPerSecond);
			graphic.color = colors[frame % colors.Length];
		}
	}
}
