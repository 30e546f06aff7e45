using UnityEngine;
using Xunit;

// The tests share the engine's global state (objects, clock, active scene), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
	/// <summary>
	/// A scene object to run coroutines on, in a freshly reset engine.
	/// </summary>
	public class CoroutineHost : MonoBehaviour {
		public static CoroutineHost Create() {
			EngineHost.Reset();
			return new GameObject("host").AddComponent<CoroutineHost>();
		}
	}
}
