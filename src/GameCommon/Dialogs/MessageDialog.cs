/*
 * Shows a message with a single acknowledge button, run as a coroutine. Awake finds its Text
 * children by hierarchy: the one directly under this object becomes the message, and any deeper
 * one becomes the button label; both are then recorded as defaults. DisplayMessage fills the texts
 * and plays the optional in-animation. It then polls each fixed step until OkPressed sets the
 * flag, either through the button or through Update's Return/keypad Enter handling. Finally it
 * plays the optional out-animation and hides the object.
 */
using System.Collections;
using UnityEngine;
using GameCommon.Animations;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class MessageDialog : MonoBehaviour {
		public AnimBase inAnimation;
		public AnimBase outAnimation;
		protected Text messageText;
		protected Button button;
		protected Text buttonText;

		private bool okPressed;
		private string defaultMessage;
		private string defaultButtonLabel;

		public void Awake() {
			// When several Text components sit at the same level, the last one enumerated wins
			// that role.
			foreach (Text text in base.GetComponentsInChildren<Text>()) {
				if ((text.transform.parent == base.transform)) {
					this.messageText = text;
				}
				else {
					this.buttonText = text;
				}
			}

			this.button = base.GetComponentInChildren<Button>();
			this.defaultMessage = this.messageText.text;
			this.defaultButtonLabel = this.buttonText.text;
		}

		public void Update() {
			// Enter only counts while the button is interactable and active, so key presses during
			// either animation are ignored.
			if (this.button.interactable && this.button.IsActive()) {
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
					this.OkPressed();
				}
			}
		}

		public IEnumerator DisplayMessage(string message = null, string buttonLabel = null) {
			this.gameObject.SetActive(true);
			this.messageText.text = (message ?? this.defaultMessage);
			this.buttonText.text = (buttonLabel ?? this.defaultButtonLabel);
			this.button.interactable = false;
			// With no animation assigned, yielding null simply waits one frame.
			yield return ((this.inAnimation == null) ? null : base.StartCoroutine(this.inAnimation.Animate(true)));
			this.button.interactable = true;
			// The flag is reset after the intro, so an OkPressed call made during the intro is
			// discarded.
			this.okPressed = false;
			while ((!this.okPressed)) {
				yield return new WaitForFixedUpdate();
			}

			this.button.interactable = false;
			yield return ((this.outAnimation == null) ? null : base.StartCoroutine(this.outAnimation.Animate(true)));
			this.gameObject.SetActive(false);
		}

		public void OkPressed() {
			this.okPressed = true;
		}
	}
}
