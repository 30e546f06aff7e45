/*
 * Shows a message that is dismissed by holding every key in keys at the same time. Awake uses the
 * Text directly under this object as the message and records its default text. Update sets the
 * flag on any frame in which all listed keys are down. DisplayMessage shows the text, plays the
 * optional in-animation, and waits each fixed step for the flag. It then plays the out-animation
 * and hides the object.
 */
using System.Collections;
using UnityEngine;
using GameCommon.Animations;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class PressKeysToContinueDialog : MonoBehaviour {
		public KeyCode[] keys;
		public AnimBase inAnimation;
		public AnimBase outAnimation;
		protected Text messageText;

		private bool okPressed;
		private string defaultMessage;

		public void Awake() {
			foreach (Text text in base.GetComponentsInChildren<Text>()) {
				if ((text.transform.parent == base.transform)) {
					this.messageText = text;
				}
			}

			this.defaultMessage = this.messageText.text;
		}

		public void Update() {
			// With an empty keys array this stays true, so the flag is set every frame and the
			// wait ends after one step.
			bool pressedAllKeys = true;
			foreach (KeyCode keyCode in this.keys) {
				if (!Input.GetKey(keyCode)) {
					pressedAllKeys = false;
				}
			}

			if (pressedAllKeys) {
				this.okPressed = true;
			}
		}

		public IEnumerator DisplayMessage(string message = null, string buttonLabel = null) {
			this.gameObject.SetActive(true);
			this.messageText.text = (message ?? this.defaultMessage);
			yield return ((this.inAnimation == null) ? null : base.StartCoroutine(this.inAnimation.Animate(true)));
			// The flag is cleared after the intro, but keys still held at that point set it again
			// on the next Update.
			this.okPressed = false;
			while ((!this.okPressed)) {
				yield return new WaitForFixedUpdate();
			}

			yield return ((this.outAnimation == null) ? null : base.StartCoroutine(this.outAnimation.Animate(true)));
			this.gameObject.SetActive(false);
		}

		public void OkPressed() {
			this.okPressed = true;
		}
	}
}
