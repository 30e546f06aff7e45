/*
 * Asks a yes/no question as a coroutine and reports the answer through a callback. Awake captures
 * the button label Texts, including inactive ones, and the default texts. DisplayChoice applies
 * the custom message and labels or the defaults, and locks both buttons during the in-animation.
 * It then clears the nullable response and polls each fixed step until ButtonPressed stores true
 * or false. Once answered, the buttons lock, the callback runs, and the out-animation plays before
 * the object is deactivated.
 */
using System;
using System.Collections;
using UnityEngine;
using GameCommon.Animations;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class YesNoDialog : MonoBehaviour {
		public Text messageText;
		public Button yesButton;
		public Button noButton;
		public AnimBase inAnimation;
		public AnimBase outAnimation;

		private Text yesLabel;
		private Text noLabel;

		/// <summary>
		/// Null means no answer yet, which is distinct from a stored false for "no".
		/// </summary>
		private bool? response;
		private string defaultMessage;
		private string defaultYesLabel;
		private string defaultNoLabel;

		public void Awake() {
			this.yesLabel = this.yesButton.gameObject.GetComponentInChildren<Text>(true);
			this.noLabel = this.noButton.gameObject.GetComponentInChildren<Text>(true);
			this.defaultMessage = this.messageText.text;
			this.defaultYesLabel = this.yesLabel.text;
			this.defaultNoLabel = this.noLabel.text;
		}

		public void Update() {
			if (this.yesButton.interactable && this.yesButton.IsActive()) {
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
					this.ButtonPressed(true);
				}
			}

			// This check runs after the yes check, so if Enter and Escape are released in the same
			// frame, "no" overwrites "yes".
			if (this.noButton.interactable && this.noButton.IsActive()) {
				if (Input.GetKeyUp(KeyCode.Backspace) || Input.GetKeyUp(KeyCode.Escape)) {
					this.ButtonPressed(false);
				}
			}
		}

		public IEnumerator DisplayChoice(Action<bool> onAnswered, string message = null, string customYesLabel = null, string customNoLabel = null) {
			this.gameObject.SetActive(true);
			this.messageText.text = (message ?? this.defaultMessage);
			this.yesLabel.text = (customYesLabel ?? this.defaultYesLabel);
			this.noLabel.text = (customNoLabel ?? this.defaultNoLabel);
			this.yesButton.interactable = false;
			this.noButton.interactable = false;
			yield return ((this.inAnimation == null) ? null : base.StartCoroutine(this.inAnimation.Animate(true)));
			this.yesButton.interactable = true;
			this.noButton.interactable = true;
			// Cleared after the intro, so a stale answer from an earlier showing or a call made
			// during the intro is discarded.
			this.response = null;
			while ((this.response == null)) {
				yield return new WaitForFixedUpdate();
			}

			this.yesButton.interactable = false;
			this.noButton.interactable = false;
			// The buttons are already locked here, so a second press cannot change the answer
			// passed out.
			onAnswered(this.response.Value);
			yield return ((this.outAnimation == null) ? null : base.StartCoroutine(this.outAnimation.Animate(true)));
			this.gameObject.SetActive(false);
		}

		public void ButtonPressed(bool val) {
			this.response = val;
		}
	}
}
