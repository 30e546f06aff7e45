/*
 * Shows a modal text-entry prompt as a coroutine. DisplayInput activates the object and fills the
 * message, placeholder and button label, falling back to the texts captured in Awake. It then
 * waits through AnimateIn and polls every fixed step until ButtonCallback sets isPressed.
 * OnTextEdit enables the button only while the trimmed text is non-empty. The typed text is handed
 * to the callback before AnimateOut runs and the object is deactivated. Awake must run before
 * DisplayInput, because the fallbacks come from it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class InputDialog : MonoBehaviour {
		public Text messageText;
		public Text placeholderText;
		public InputField inputField;
		public Button button;

		private bool isPressed;
		private string defaultMessage;
		private string defaultPlaceholder;
		private string defaultButtonLabel;

		public void Awake() {
			this.defaultMessage = this.messageText.text;
			this.defaultPlaceholder = this.placeholderText.text;
			this.defaultButtonLabel = this.button.GetComponentInChildren<Text>().text;
		}

		public IEnumerator DisplayInput(Action<string> callback, string message = null, string placeholder = null, string buttonLabel = null) {
			this.gameObject.SetActive(true);
			this.messageText.text = (message ?? this.defaultMessage);
			this.placeholderText.text = (placeholder ?? this.defaultPlaceholder);
			this.button.GetComponentInChildren<Text>().text = (buttonLabel ?? this.defaultButtonLabel);
			this.inputField.text = String.Empty;
			// Both controls stay locked until the intro finishes. After that the button stays
			// disabled until OnTextEdit sees non-blank text, so input of "  " keeps it off.
			this.button.interactable = false;
			this.inputField.interactable = false;
			// The flag is cleared here so a press left over from an earlier showing cannot end
			// this one at once.
			this.isPressed = false;
			yield return base.StartCoroutine(this.AnimateIn());
			this.inputField.interactable = true;
			while ((!this.isPressed)) {
				yield return new WaitForFixedUpdate();
			}

			// The controls are locked before the callback runs, so further edits or clicks cannot
			// change what was passed out.
			this.button.interactable = false;
			this.inputField.interactable = false;
			callback(this.inputField.text);
			yield return base.StartCoroutine(this.AnimateOut());
			this.gameObject.SetActive(false);
		}

		public void ButtonCallback() {
			this.isPressed = true;
		}

		public void OnTextEdit(string text) {
			this.button.interactable = (text.Trim().Length > 0);
		}

		/// <summary>
		/// AnimateIn and AnimateOut can be overridden by subclasses; these base versions only wait
		/// one frame.
		/// </summary>
		protected virtual IEnumerator AnimateIn() {
			yield return null;
		}

		protected virtual IEnumerator AnimateOut() {
			yield return null;
		}
	}
}
