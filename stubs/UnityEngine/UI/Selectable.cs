// Stand-in for Unity's UnityEngine.UI.Selectable, Button and InputField (plain C#, no input module).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;

		Image targetImage;
		/// <summary>The Image drawn for this control; defaults to the Image on the same object.</summary>
		public Image image {
			get { return targetImage != null ? targetImage : (targetImage = GetComponent<Image>()); }
			set { targetImage = value; }
		}

		/// <summary>No keyboard focus here: the host sends input to controls by name.</summary>
		public virtual void Select() {}
	}

	public class Button : Selectable {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent {}

		/// <summary>The host or a test invokes this for a click on an active, interactable button.</summary>
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class InputField : Selectable {
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> {}
		[Serializable]
		public class SubmitEvent : UnityEvent<string> {}

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public bool readOnly { get; set; }

		string value = "";
		/// <summary>Setting a different text raises onValueChanged, as Unity does.</summary>
		public string text {
			get { return value; }
			set {
				string newValue = value ?? "";
				if (newValue == this.value) return;
				this.value = newValue;
				onValueChanged.Invoke(newValue);
			}
		}

		/// <summary>No keyboard focus here: the host types into the field by name.</summary>
		public void ActivateInputField() {}
	}
}
