using System.Collections;
using UnityEngine;

namespace GameCommon.Animations {
	/// <summary>
	/// An animation a dialog plays when it shows or hides, run as a coroutine.
	/// </summary>
	public abstract class AnimBase : MonoBehaviour {
		/// <summary>
		/// Plays the animation as authored when forward is true, or reversed; ends when done.
		/// </summary>
		public abstract IEnumerator Animate(bool forward);
	}
}
