using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// While enabled, pulses its Graphic's alpha between minAlpha and maxAlpha, frequency times
	/// a second; minAlpha equal to maxAlpha holds it steady.
	/// </summary>
	public class UIAlphaThrob : MonoBehaviour {
		public float frequency = 1f;
		public float minAlpha = 0f;
		public float maxAlpha = 1f;

		private Graphic graphic;

		public void Update() {
			if (graphic == null) {
				graphic = GetComponent<Graphic>();
			}
			float wave = 0.5f + 0.5f * Mathf.Cos(2f * Mathf.PI * frequency * Time.time);
			graphic.ChangeAlpha(Mathf.Lerp(minAlpha, maxAlpha, wave));
		}
	}
}
