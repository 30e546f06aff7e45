using UnityEngine;

namespace GameCommon {
	/// <summary>
	/// While enabled, moves its transform by velocity (local units a second).
	/// </summary>
	public class AutoScrolling : MonoBehaviour {
		public Vector3 velocity = new Vector3(-10f, 0f, 0f);

		private Vector3 startPosition;

		public void Awake() {
			startPosition = transform.localPosition;
		}

		public void Update() {
			transform.localPosition += velocity * Time.deltaTime;
		}

		/// <summary>
		/// Back to where it was placed in the scene.
		/// </summary>
		public void ResetPosition() {
			transform.localPosition = startPosition;
		}
	}
}
