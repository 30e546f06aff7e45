/*
 * Wraps an OptionSpinner in a modal choice with an OK button and an optional YesNoDialog
 * confirmation. DisplayChoice turns key/value pairs into options, using the key as the value and
 * the value as the label. It refreshes the spinner, optionally preselects currentValue and plays
 * the in-animation. It then loops: unlock the controls, wait for OkPressed, lock them, and either
 * ask confirmDialog or accept straight away. Update maps Return/keypad Enter to OK and the arrow
 * keys to the spinner's previous and next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCommon.Animations;
using System;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class OptionSpinnerDialog : MonoBehaviour {
		public OptionSpinner spinner;
		public Text messageText;
		public Button okButton;
		public YesNoDialog confirmDialog;
		public string confirmMessage;
		public Color messageEmphasisColour;
		public AnimBase inAnimation;
		public AnimBase outAnimation;

		private Text okLabelText;

		private bool okPressed;
		private string defaultMessage;
		private string defaultOkLabel;

		public void Awake() {
			this.okLabelText = this.okButton.GetComponentInChildren<Text>(true);
			this.defaultMessage = this.messageText.text;
			this.defaultOkLabel = this.okLabelText.text;
		}

		public void Update() {
			if (this.okButton.interactable && this.okButton.IsActive()) {
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
					this.OkPressed();
				}
			}
			// Arrow keys are forwarded in every state; the spinner itself ignores them while it is
			// not interactable.
			if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.LeftArrow)) {
				this.spinner.PreviousOption();
			}
			if (Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.RightArrow)) {
				this.spinner.NextOption();
			}
		}

		public IEnumerator DisplayChoice(Action<string> onAnswered, ICollection<KeyValuePair<string, string>> options, string message = null, string okLabel = null, string currentValue = null, Action<string> onAnsweredUnconfirmed = null) {
			this.gameObject.SetActive(true);
			this.messageText.text = (message ?? this.defaultMessage);
			this.okLabelText.text = (okLabel ?? this.defaultOkLabel);
			var optionDefs = new List<OptionSpinner.OptionDef>();
			foreach (KeyValuePair<string, string> entry in options) {
				optionDefs.Add(new OptionSpinner.OptionDef {
					label = entry.Value,
					value = entry.Key,
				});
			}

			this.spinner.optionDefs = optionDefs;
			this.spinner.RefreshOptions();
			// The selectedValue setter throws ArgumentException when no option has that value.
			if ((currentValue != null)) {
				this.spinner.selectedValue = currentValue;
			}

			this.okButton.interactable = false;
			this.spinner.interactable = false;
			yield return ((this.inAnimation == null) ? null : base.StartCoroutine(this.inAnimation.Animate(true)));
			bool confirmed = false;
			while ((!confirmed)) {
				this.okButton.interactable = true;
				this.spinner.interactable = true;
				this.okPressed = false;
				yield return new WaitUntil(() => {
					return this.okPressed;
				});
				this.okButton.interactable = false;
				this.spinner.interactable = false;
				if ((this.confirmDialog != null)) {
					// This callback fires on every OK press before confirmation, so it can report
					// picks that are later rejected.
					if ((onAnsweredUnconfirmed != null)) {
						onAnsweredUnconfirmed(this.spinner.selectedValue);
					}

					// confirmMessage is a format string: {0} receives the selected label and {1}
					// the emphasis colour as hex from ColourUtils.
					string showMessage = ((this.confirmMessage == null) ? null : string.Format(this.confirmMessage, this.spinner.optionDefs[this.spinner.selectedIndex].label, ColourUtils.ColourToHex(this.messageEmphasisColour)));
					// A "no" answer leaves confirmed false, so the loop unlocks the controls again
					// for another pick.
					yield return base.StartCoroutine(this.confirmDialog.DisplayChoice((bool c) => {
						confirmed = c;
					}, message: showMessage));
				}
				else {
					confirmed = true;
				}
			}

			// Runs once, after a confirmed pick and before the out-animation.
			onAnswered(this.spinner.selectedValue);
			yield return ((this.outAnimation == null) ? null : base.StartCoroutine(this.outAnimation.Animate(true)));
			this.gameObject.SetActive(false);
		}

		public void OkPressed() {
			this.okPressed = true;
		}
	}
}
