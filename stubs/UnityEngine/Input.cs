// Stand-in for Unity's UnityEngine.Input, Touch and KeyCode (plain C#; keys come from EngineHost.PressKeys).
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>
	/// These members take default sequential values starting at 0. Unity's KeyCode members have
	/// fixed numeric codes, so casting between int and KeyCode gives different results here than in
	/// Unity.
	/// </summary>
	public enum KeyCode {
		None, Backspace, Tab, Return, Escape, Space, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift,
		Mouse0, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Keys pressed with EngineHost.PressKeys: GetKeyDown and GetKey during the next frame, GetKeyUp
	/// the frame after. Mouse buttons are KeyCode.Mouse0..2. No touches; the mouse stays at zero.
	/// </summary>
	public static class Input {
		private static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }

		internal static void Press(KeyCode[] keys) {
			pending.UnionWith(keys);
		}

		internal static void NextFrame() {
			up.Clear();
			up.UnionWith(held);
			held.Clear();
			down.Clear();
			down.UnionWith(pending);
			held.UnionWith(pending);
			pending.Clear();
		}

		internal static void Clear() {
			pending.Clear();
			down.Clear();
			held.Clear();
			up.Clear();
		}
	}
}
