using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// Shows a 0..1 progress as the fill amount of an Image.
	/// </summary>
	public class ProgressIndicator : MonoBehaviour {
		public Image fillImage;

		private float value;

		public float progress {
			get { return value; }
			set {
				this.value = Mathf.Clamp01(value);
				if (fillImage == null) {
					fillImage = GetComponent<Image>();
				}
				fillImage.fillAmount = this.value;
			}
		}
	}
}
