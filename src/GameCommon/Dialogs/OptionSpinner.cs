/*
 * Turns a list of label/value options into a wrapping spinner that can be dragged, flicked,
 * scrolled or stepped. Its state is one float, spinnerPosition, measured in option units; the
 * rounded value, wrapped by the option count, is the selected index, and the fractional part
 * shifts the container. Update either follows an active Drag, or freewheels with friction after a
 * throw, or eases back toward the nearest whole option. Each change ends with UpdateDisplay, which
 * rewrites the labels on a fixed odd number of cloned template children, each keyed by its
 * distance from the centre.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
	public class OptionSpinner : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IScrollHandler {

		[Serializable]
		public class OptionDef {
			public string label;
			public string value;
		}

		[Tooltip("The object that will contain the visible options. Recommended to have a layout component to control option positioning")]
		public RectTransform optionContainer;

		[Tooltip("The object that will be cloned to create the visible options. Must have a Text component somewhere")]
		public RectTransform optionTemplate;

		[Tooltip("The object through which the options will be visible. Recommended to have a mask component")]
		public RectTransform viewport;

		[Tooltip("Direction the spinner rotates")]
		public bool horizontal;

		[Tooltip("The available options to select from")]
		public List<OptionDef> optionDefs = new List<OptionDef>();

		[Tooltip("Makes each option 'click' into place when dragging the spinner")]
		public bool ratcheted = true;

		[Tooltip("Allow the spinner to freewheel when flicked after dragging")]
		public bool throwable = true;

		[Tooltip("Rate at which the spinner nudges itself to the nearest option")]
		public float recentreSpeed = 5;

		[Tooltip("Rate that spinner deccelerates when freewheeling")]
		public float frictionCoefficient = 10e-3f;

		[Tooltip("Can be toggled off to disable the spinner")]
		public bool interactable = true;

		/// <summary>
		/// Maps a child's distance from the centre child (for example -2..2 with five children) to
		/// that child's Text.
		/// </summary>
		private Dictionary<int, Text> displayRefs = new Dictionary<int, Text>();

		/// <summary>
		/// Whole numbers put an option exactly centred. The value is not kept within the option
		/// count; wrapping happens only when it is read.
		/// </summary>
		private float spinnerPosition;
		/// <summary>
		/// Measured in options per second, and applied only while no drag is active.
		/// </summary>
		private float spinnerSpeed;
		
		/// <summary>
		/// A copy of optionDefs made by DoRefreshOptions. Edits to optionDefs take effect only
		/// after RefreshOptions, and this list is never empty.
		/// </summary>
		private List<OptionDef> currentOptionDefs;

		/// <summary>
		/// Null whenever no pointer is holding the spinner.
		/// </summary>
		private Drag drag;

		private Vector2 optionContainerOrigin;

		private const float MOUSEWHEEL_SPEED = 5e-1f;

		public int selectedIndex {
			get {
				return this.PositionToOptionIndex(this.spinnerPosition);
			}
			set {
				this.DoSetSelectedIndex(value);
				this.UpdateDisplay();
			}
		}

		public string selectedValue {
			get {
				return this.currentOptionDefs[this.selectedIndex].value;
			}
			set {
				this.DoSetSelectedValue(value);
				this.UpdateDisplay();
			}
		}

		public void Awake() {
			// The resting position is recorded before UpdateDisplay first moves the container.
			// Options must exist before UpdateDisplay, which indexes them.
			this.optionContainerOrigin = this.optionContainer.localPosition;
			this.DoRefreshOptions();
			this.CreateContainerChildren();
			this.UpdateDisplay();
		}

		public void NextOption() {
			if ((!this.interactable)) {
				return;
			}

			int nextIndex = this.WrapOptionIndex((this.selectedIndex + 1));
			// The target is built relative to position 0 and placed 0.4 options short of it.
			// round(p-0.4) still equals p, so selectedIndex already reports the new option, and
			// Update's recentring slides the remaining 0.4.
			this.spinnerPosition = this.OptionIndexToPosition(nextIndex, -0.4f);
			this.UpdateDisplay();
		}

		public void PreviousOption() {
			if ((!this.interactable)) {
				return;
			}

			int previousIndex = this.WrapOptionIndex((this.selectedIndex - 1));
			this.spinnerPosition = this.OptionIndexToPosition(previousIndex, 0.4f);
			this.UpdateDisplay();
		}

		public void OnPointerDown(PointerEventData eventData) {
			if ((!this.interactable)) {
				return;
			}

			if ((this.drag == null)) {
				// EventSystem gives the mouse negative pointer ids, so null here means the mouse
				// and any other id is treated as a touch finger. A drag already in progress is not
				// replaced.
				int? touchId = (eventData.pointerId < 0 ? null : ((int?)eventData.pointerId));
				this.drag = new Drag(touchId, this.PointerPosition(touchId), this.spinnerPosition);
			}
		}

		public void OnPointerUp(PointerEventData eventData) {
			if ((this.drag != null)) {
				if ((this.throwable && this.interactable)) {
					// The pointer's speed in pixels per second, divided by one option's
					// world-space size, gives options per second.
					this.spinnerSpeed = (this.RelevantAxis(this.drag.pointerVelocity) / this.RelevantAxis(this.UnscaledSize(this.optionTemplate)));
				}

				this.drag = null;
			}
		}

		public void OnScroll(PointerEventData eventData) {
			if ((!this.interactable)) {
				return;
			}

			// Each unit of scroll along the relevant axis moves the spinner half an option.
			this.spinnerPosition += (this.RelevantAxis(eventData.scrollDelta) * MOUSEWHEEL_SPEED);
			this.UpdateDisplay();
		}

		public void Update() {
			if ((this.drag != null)) {
				if (this.interactable) {
					Vector2 currentPointerPosition = this.PointerPosition(this.drag.touchId);
					// Velocity must be read before pointerPrevious is overwritten, because the
					// mouse path measures movement since that previous position.
					this.drag.pointerVelocity = this.DragVelocity(this.drag);
					this.drag.pointerPrevious = currentPointerPosition;
					Vector2 pointerOffset = (currentPointerPosition - this.drag.pointerStart);
					// The position comes from the total offset since the press rather than summed
					// deltas, so the result does not drift. For example, a 120-pixel offset with
					// 80-pixel options gives spinnerStart + 1.5.
					this.spinnerPosition = (this.drag.spinnerStart + (this.RelevantAxis(pointerOffset) / this.RelevantAxis(this.UnscaledSize(this.optionTemplate))));
					this.UpdateDisplay();
				}
			}
			else if ((this.throwable && Mathf.Abs(this.spinnerSpeed) > 15e-2f)) {
				// frictionCoefficient raised to deltaTime makes the decay frame-rate independent.
				// With 0.01, the speed falls to 1% after one second, and freewheeling stops once
				// it drops to 0.15 options per second or below.
				this.spinnerSpeed *= Mathf.Pow(this.frictionCoefficient, Time.deltaTime);
				this.spinnerPosition += (this.spinnerSpeed * Time.deltaTime);
				this.UpdateDisplay();
			}
			else {
				float[] indexAndOffset = this.PositionToOptionIndexAndOffset(this.spinnerPosition);
				if ((Mathf.Abs(indexAndOffset[1]) > 1e-2f)) {
					// The position moves toward the whole-option position nearest the current one,
					// at recentreSpeed options per second. It stops adjusting once the displayed
					// offset is within 0.01.
					this.spinnerPosition = Mathf.MoveTowards(this.spinnerPosition, this.OptionIndexToPosition(((int)(indexAndOffset[0])), 0, closestTo: this.spinnerPosition), (this.recentreSpeed * Time.deltaTime));
					this.UpdateDisplay();
				}
			}
		}

		public void RefreshOptions() {
			this.DoRefreshOptions();
			this.UpdateDisplay();
		}

		private Touch? FindTouch(int touchId) {
			foreach (Touch touch in Input.touches) {
				if ((touch.fingerId == touchId)) {
					return touch;
				}
			}

			return null;
		}

		private Vector2 DragVelocity(Drag drag) {
			if (drag.touchId != null) {
				Touch? touch = this.FindTouch(drag.touchId.Value);
				if ((touch != null) && (touch.Value.deltaTime > 0f)) {
					return (touch.Value.deltaPosition / touch.Value.deltaTime);
				}
			}

			// Otherwise velocity is the mouse's movement since pointerPrevious divided by the
			// frame time.
			return (((Vector2)Input.mousePosition - drag.pointerPrevious) / Time.deltaTime);
		}

		private Vector2 PointerPosition(int? touchId) {
			return ((touchId == null) ? (Vector2)Input.mousePosition : this.FindTouch(touchId.Value).Value.position);
		}

		private void DoSetSelectedIndex(int index) {
			if (((index < 0) || (index >= this.currentOptionDefs.Count))) {
				throw new ArgumentException(string.Format("Invalid index: {0}", index));
			}

			this.spinnerPosition = this.OptionIndexToPosition(index);
		}

		private void DoSetSelectedValue(string value) {
			for (int index = 0; (index < this.currentOptionDefs.Count); index += 1) {
				if ((this.currentOptionDefs[index].value == value)) {
					this.spinnerPosition = this.OptionIndexToPosition(index);
					return;
				}
			}

			// Only the first option with a matching value is used.
			throw new ArgumentException(string.Format("Invalid value: {0}", value));
		}

		private void DoRefreshOptions() {
			this.currentOptionDefs = new List<OptionDef>(this.optionDefs);
			if ((this.currentOptionDefs.Count == 0)) {
				// A single placeholder keeps every index lookup valid when no options are given.
				// Its value is an empty string.
				this.currentOptionDefs.Add(new OptionDef {
					label = I18n._("lbl", "No options"),
					value = string.Empty,
				});
			}

			this.spinnerPosition = this.OptionIndexToPosition(0);
		}

		private void UpdateDisplay() {
			int centreIndex = this.selectedIndex;
			foreach (KeyValuePair<int, Text> entry in this.displayRefs) {
				// Labels wrap, so with three options and centre 0 the child at -1 shows option 2.
				entry.Value.text = this.currentOptionDefs[this.WrapOptionIndex((centreIndex + entry.Key))].label;
			}

			float screenOffset = this.PositionToOptionOffset(this.spinnerPosition);
			// The container is shifted by the displayed fractional offset times the template's
			// size on the active axis. For example, position 2.3 with no ratchet moves it 0.3 of
			// an option from its origin.
			this.optionContainer.localPosition = (this.optionContainerOrigin + (screenOffset * this.RelevantAxisVec(this.optionTemplate.sizeDelta)));
		}

		private void CreateContainerChildren() {
			foreach (Transform child in this.optionContainer) {
				GameObject.Destroy(child.gameObject);
			}

			// Enough children are made to fill the viewport plus one, then the count is bumped to
			// odd so there is a centre child. A 240 viewport with 80 templates gives 3+1=4, raised
			// to 5 (keys -2..2); a 300 viewport gives 4+1=5, which is left as is.
			int nChildren = (Mathf.CeilToInt((this.RelevantAxis(this.viewport.sizeDelta) / this.RelevantAxis(this.optionTemplate.sizeDelta))) + 1);
			nChildren += ((1 - (nChildren % 2)));
			int nChildrenHalf = (nChildren / 2);
			this.displayRefs.Clear();
			for (int index = 0; (index < nChildren); index += 1) {
				RectTransform newChild = GameObject.Instantiate<RectTransform>(this.optionTemplate, this.optionContainer);
				// Clones are activated, so the template itself can stay inactive.
				newChild.gameObject.SetActive(true);
				this.displayRefs[(index - nChildrenHalf)] = newChild.GetComponentInChildren<Text>();
			}
		}

		private int WrapOptionIndex(int index) {
			int nOptions = this.currentOptionDefs.Count;
			if ((index < 0)) {
				// A negative index is lifted by the smallest multiple of the count that makes it
				// non-negative. For example, -4 with 3 options adds 6, giving 2. The count is
				// never zero because of the placeholder.
				index += (Mathf.CeilToInt((((float)index) / ((float)nOptions)) * -1f) * nOptions);
			}

			return (index % nOptions);
		}

		private float[] PositionToOptionIndexAndOffset(float position) {
			float snappedPosition = Mathf.Round(position);
			float offsetPosition = (position - snappedPosition);
			if (this.ratcheted) {
				// With ratcheting on, the offset in -0.5..0.5 is shifted to 0..1, passed through
				// LerpUtils.CubicOutIn, and shifted back. This makes the displayed motion differ
				// from the raw position.
				offsetPosition = (LerpUtils.CubicOutIn((offsetPosition + 0.5f)) - 0.5f);
			}

			float wrappedIndex = this.WrapOptionIndex(((int)(snappedPosition)));
			return new float[] {
				wrappedIndex,
				offsetPosition,
			};
		}

		private int PositionToOptionIndex(float position) {
			return ((int)(this.PositionToOptionIndexAndOffset(position)[0]));
		}

		private float PositionToOptionOffset(float position) {
			return this.PositionToOptionIndexAndOffset(position)[1];
		}

		private float OptionIndexToPosition(int index, float offset = 0, float closestTo = 0) {
			float[] indexAndOffset = this.PositionToOptionIndexAndOffset(closestTo);
			float indexOffset = MathUtils.ModularOffset(indexAndOffset[0], index, this.currentOptionDefs.Count);
			// The result starts from closestTo minus its displayed offset, adds the step that
			// MathUtils.ModularOffset gives from closestTo's index to the target, then adds the
			// extra offset.
			return ((closestTo - indexAndOffset[1]) + indexOffset + offset);
		}

		private float RelevantAxis(Vector2 vector) {
			return (this.horizontal ? vector.x : vector.y);
		}

		private Vector2 RelevantAxisVec(Vector2 vector) {
			return (this.horizontal ? new Vector2(vector.x, 0f) : new Vector2(0f, vector.y));
		}

		private Vector2 UnscaledSize(RectTransform rectTransform) {
			Vector3[] worldCorners = new Vector3[4];
			rectTransform.GetWorldCorners(worldCorners);
			// Width and height are taken from GetWorldCorners, so they are in world units,
			// including any scaling.
			return new Vector2(Mathf.Abs((worldCorners[2].x - worldCorners[0].x)), Mathf.Abs((worldCorners[1].y - worldCorners[0].y)));
		}

		private class Drag {
			public readonly int? touchId;
			public readonly Vector2 pointerStart;
			public readonly float spinnerStart;

			public Vector2 pointerPrevious;
			public Vector2 pointerVelocity;

			public Drag(int? touchId, Vector2 pointerStart, float spinnerStart) {
				this.touchId = touchId;
				this.pointerStart = pointerStart;
				this.spinnerStart = spinnerStart;
				this.pointerPrevious = pointerStart;
				this.pointerVelocity = Vector2.zero;
			}

			public override string ToString() {
				return string.Format("Drag(touchId={0},pointerStart={1},spinnerStart={2},pointerPrevious={3},pointerVelocity={4})", touchId, pointerStart, spinnerStart, pointerPrevious, pointerVelocity);
			}
		}
	}
}
