/*
 * Shows a two-option choice and reports the player's pick through a coroutine. Awake caches the
 * child text components and captures the starting message, labels, sprite and text colour as
 * defaults, so it must run before DisplayChoice. DisplayChoice fills any null argument from those
 * defaults, plays the in animation, then polls until OkPressed sets its flag. The side-button
 * handlers record 0 or 1, swap the highlighted look between the buttons and reveal the confirm
 * button, so confirm is only shown after a side is picked.
 */
using System;
using System.Collections;
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs
{
    public class BinaryChoiceDialog : MonoBehaviour
    {
		public Text messageText;
		public Button leftButton;
		public Button rightButton;
		public Button confirmButton;
		Text confirmButtonText;
		Text leftButtonText;
		Text rightButtonText;
		public Sprite pressedSprite;
		public AnimBase inAnimation;
		public AnimBase outAnimation;
		bool okPressed = false;

		string defaultMessage;
		string defaultButtonLabel;
		string defaultLeftButtonLabel;
		string defaultRightButtonLabel;
		/// <summary>
		/// Null until a side button sets 0 for left or 1 for right; DisplayChoice reads it with
		/// .Value, so OK must follow a side pick.
		/// </summary>
		int? response;
		Action onLeftButton;
		Action onRightButton;
		Sprite defaultButtonSprite;
		Color defaultButtonTextColour;

		public void Awake()
		{
			rightButtonText = rightButton.GetComponentInChildren<Text>();
			leftButtonText = leftButton.GetComponentInChildren<Text>();
			confirmButtonText = confirmButton.GetComponentInChildren<Text>();

			// Deal with defaults
			defaultMessage = messageText.text;
			defaultButtonLabel = confirmButtonText.text;
			defaultRightButtonLabel = rightButtonText.text;
			defaultLeftButtonLabel = leftButtonText.text;
			// The left button's sprite and text colour serve as the unpressed look for both
			// buttons.
			defaultButtonSprite = leftButton.GetComponent<Image>().sprite;
			defaultButtonTextColour = leftButtonText.color;
		}

		/// <summary>
		/// Displays the question.
		/// </summary>
		/// <param name="onAnswered">On answered.</param>
		/// <param name="message">Message.</param>
		/// <param name="buttonLabel">Button label.</param>
		public IEnumerator DisplayChoice(Action<int> onAnswered, Action onLeftButtonDelegate = null, Action onRightButtonDelegate = null, string message = null, string leftButtonLabel = null, string rightButtonLabel = null, string buttonLabel = null)
		{
			onLeftButton = onLeftButtonDelegate;
			onRightButton = onRightButtonDelegate;
			gameObject.SetActive(true);
			// An earlier showing's choice and its disabled confirm button are cleared.
			response = null;
			confirmButton.interactable = true;
			confirmButton.gameObject.SetActive(false);

			messageText.text = message ?? defaultMessage;
			confirmButtonText.text = buttonLabel ?? defaultButtonLabel;
			leftButtonText.text = leftButtonLabel ?? defaultLeftButtonLabel;
			rightButtonText.text = rightButtonLabel ?? defaultRightButtonLabel;
			// With no animation assigned this yields null, which waits a single frame.
			yield return inAnimation ? StartCoroutine(inAnimation.Animate(true)) : null;
			// The flag is reset only after the in animation, so presses made during it are
			// discarded.
			okPressed = false;
			while (!okPressed) yield return new WaitForFixedUpdate();
			// Disabling confirm blocks further presses while the answer is handled and the out
			// animation plays.
			confirmButton.interactable = false;
			onAnswered(response.Value);
			yield return outAnimation ? StartCoroutine(outAnimation.Animate(true)) : null;
			gameObject.SetActive(false);
		}

		public void OkPressed()
		{
			okPressed = true;
		}

		public void RightButtonPressed()
		{
			onRightButton?.Invoke();
			rightButton.GetComponent<Image>().sprite = pressedSprite;
			rightButtonText.color = Color.white;
			leftButton.GetComponent<Image>().sprite = defaultButtonSprite;
			leftButtonText.color = defaultButtonTextColour;
			response = 1;
			confirmButton.gameObject.SetActive(true);
		}

		public void LeftButtonPressed()
		{
			onLeftButton?.Invoke();
			// Picking one side restores the other to its default look, so only one ever appears
			// selected.
			leftButton.GetComponent<Image>().sprite = pressedSprite;
			leftButtonText.color = Color.white;
			rightButton.GetComponent<Image>().sprite = defaultButtonSprite;
			rightButtonText.color = defaultButtonTextColour;
			response = 0;
			confirmButton.gameObject.SetActive(true);
		}
	}
}
