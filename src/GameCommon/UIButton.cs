using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// Shows a button's pressed look while a pointer holds it down, by swapping its image's sprite.
	/// </summary>
	public class UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		public Image image;
		public Sprite upSprite;
		public Sprite downSprite;

		public void OnPointerDown(PointerEventData eventData) {
			ShowPressDown();
		}

		public void OnPointerUp(PointerEventData eventData) {
			ShowPressUp();
		}

		public void ShowPressDown() {
			if (image != null && downSprite != null) {
				image.sprite = downSprite;
			}
		}

		/// <summary>
		/// Back to the released look.
		/// </summary>
		public void ShowPressUp() {
			if (image != null && upSprite != null) {
				image.sprite = upSprite;
			}
		}
	}
}
