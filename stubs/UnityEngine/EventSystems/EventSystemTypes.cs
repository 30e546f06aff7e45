// Stand-in for Unity's UnityEngine.EventSystems event data and pointer handler interfaces (plain C#).

namespace UnityEngine.EventSystems {

	public interface IEventSystemHandler {}

	public interface IPointerDownHandler : IEventSystemHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler {
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler {
		void OnScroll(PointerEventData eventData);
	}

	/// <summary>Base of the UI components.</summary>
	public abstract class UIBehaviour : MonoBehaviour {
		/// <summary>True while enabled and active in hierarchy.</summary>
		public virtual bool IsActive() {
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public class BaseEventData {}

	/// <summary>Pointer event filled by the host or a test; pointerId below 0 is the mouse.</summary>
	public class PointerEventData : BaseEventData {
		public int pointerId { get; set; } = -1;
		public Vector2 scrollDelta { get; set; }
	}
}
