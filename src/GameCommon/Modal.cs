using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	/// <summary>
	/// A drop-down choice: the trigger button opens a window of option buttons; picking one shows
	/// its label on the trigger, closes the window and reports the option's index.
	/// </summary>
	public class Modal : MonoBehaviour {
		public Button triggerButton;
		public Text triggerLabel;
		public GameObject modalWindow;
		public Button[] options;

		public event Action<int?> onOptionSelectedEvent;
		public event Action onModalOpenEvent;
		public event Action onModalCloseEvent;

		private string defaultTriggerText;
		private bool isInteractable = true;

		public int? selectedIndex { get; private set; }

		public bool isOpen {
			get { return modalWindow.activeSelf; }
		}

		/// <summary>
		/// A non-interactable modal closes and ignores the trigger and the options.
		/// </summary>
		public bool interactable {
			get { return isInteractable; }
			set {
				isInteractable = value;
				triggerButton.interactable = value;
				if (!value) {
					HideModalWindow();
				}
			}
		}

		public void Awake() {
			defaultTriggerText = triggerLabel.text;
		}

		/// <summary>
		/// The trigger button's handler.
		/// </summary>
		public void ToggleModalWindow() {
			if (isOpen) {
				HideModalWindow();
			} else {
				ShowModalWindow();
			}
		}

		public void ShowModalWindow() {
			if (!isInteractable || isOpen) {
				return;
			}
			modalWindow.SetActive(true);
			onModalOpenEvent?.Invoke();
		}

		public void HideModalWindow() {
			if (!isOpen) {
				return;
			}
			modalWindow.SetActive(false);
			onModalCloseEvent?.Invoke();
		}

		/// <summary>
		/// An option button's handler, with that option's index.
		/// </summary>
		public void SelectOption(int index) {
			if (!isInteractable) {
				return;
			}
			selectedIndex = index;
			triggerLabel.text = options[index].GetComponentInChildren<Text>().text;
			HideModalWindow();
			onOptionSelectedEvent?.Invoke(index);
		}

		/// <summary>
		/// Clears the choice, puts back the trigger's own label and closes the window, without
		/// raising events.
		/// </summary>
		public void ResetTriggerAndModal() {
			selectedIndex = null;
			triggerLabel.text = defaultTriggerText;
			modalWindow.SetActive(false);
		}
	}
}
