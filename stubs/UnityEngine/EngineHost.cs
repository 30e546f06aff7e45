// Stand-in for Unity's player loop: the host (example, tests) registers scene loaders and runs frames (plain C#).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine {

	/// <summary>
	/// Runs the game as Unity would: a frame runs posted actions, input, scene loads, Start/Update
	/// and coroutines, then advances the simulated clock by FrameDelta.
	/// </summary>
	public static class EngineHost {
		/// <summary>Game seconds per frame (Time.deltaTime).</summary>
		public const float FrameDelta = 0.02f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frameCount;
		internal static int deferDepth;
		internal static string activeScene = string.Empty;
		private static long ticks;
		private static int pending;
		/// <summary>Counts the game's own System.Net.Dns look-ups as pending.</summary>
		internal static readonly DnsLookups dnsLookups = new DnsLookups();
		private static readonly Dictionary<string, Action> loaders = new Dictionary<string, Action>();
		private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		private static readonly List<KeyValuePair<string, LoadSceneMode>> sceneLoads = new List<KeyValuePair<string, LoadSceneMode>>();
		private static readonly List<AsyncOperation> sceneLoadOps = new List<AsyncOperation>();
		private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

		internal static double now { get { return ticks * (double)FrameDelta; } }

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested { get; internal set; }

		/// <summary>Outstanding network work; while above 0 each frame also sleeps FrameDelta in real time.</summary>
		public static int pendingCount { get { return Volatile.Read(ref pending); } }

		/// <summary>Live root objects and their children, depth first, in creation order.</summary>
		public static IEnumerable<GameObject> allObjects {
			get {
				var list = new List<GameObject>();
				foreach (GameObject go in objects) {
					if (go.transform.parent == null) Collect(go, list);
				}
				return list;
			}
		}

		/// <summary>The loader builds the scene's objects in code; Awake/OnEnable run after it returns.</summary>
		public static void RegisterScene(string name, Action build) {
			loaders[name] = build;
		}

		/// <summary>Destroys every object (also DontDestroyOnLoad ones), clears loaders, time, input and quit.</summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToArray()) {
				if (go.transform.parent == null) Object.Destroy(go);
			}
			objects.Clear();
			coroutines.Clear();
			loaders.Clear();
			sceneLoads.Clear();
			sceneLoadOps.Clear();
			while (posted.TryDequeue(out _)) {}
			Input.Clear();
			ticks = 0;
			frameCount = 0;
			deferDepth = 0;
			quitRequested = false;
			activeScene = string.Empty;
			Application.lastOpenedUrl = null;
		}

		/// <summary>Loads at once: destroys objects not kept by DontDestroyOnLoad, builds the scene, makes it active.</summary>
		public static void LoadScene(string name) {
			LoadNow(name, LoadSceneMode.Single);
		}

		public static void RunFrame() {
			if (pendingCount > 0) Thread.Sleep((int)(FrameDelta * 1000));
			frameCount++;
			for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action action); n--) {
				try {
					action();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			Input.NextFrame();
			if (sceneLoads.Count > 0) {
				var loads = sceneLoads.ToArray();
				var ops = sceneLoadOps.ToArray();
				sceneLoads.Clear();
				sceneLoadOps.Clear();
				for (int i = 0; i < loads.Length; i++) {
					LoadNow(loads[i].Key, loads[i].Value);
					ops[i].isDone = true;
				}
			}
			List<MonoBehaviour> behaviours = LiveBehaviours();
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				if (SendLifecycle(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
			}
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.started && mb.isActiveAndEnabled) SendLifecycle(mb, "Update");
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.done && c.Ready()) c.Step();
			}
			ticks++;
		}

		public static void RunFrames(int count) {
			for (int i = 0; i < count; i++) RunFrame();
		}

		public static void RunSeconds(float seconds) {
			RunFrames((int)Math.Ceiling(seconds / FrameDelta - 1e-4));
		}

		/// <summary>Runs frames until condition holds (checked before each frame) or maxSeconds of game time pass.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f) {
			int frames = (int)Math.Ceiling(maxSeconds / FrameDelta - 1e-4);
			for (int i = 0; i < frames; i++) {
				if (condition()) return true;
				RunFrame();
			}
			return condition();
		}

		/// <summary>GetKeyDown and GetKey are true for these keys during the next frame, GetKeyUp the frame after.</summary>
		public static void PressKeys(params KeyCode[] keys) {
			Input.Press(keys);
		}

		/// <summary>Thread-safe: runs the action on the main thread at the start of the next frame.</summary>
		public static void Post(Action action) {
			posted.Enqueue(action);
		}

		public static void BeginPending() {
			Interlocked.Increment(ref pending);
		}

		public static void EndPending() {
			Interlocked.Decrement(ref pending);
		}

		internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode) {
			var op = new AsyncOperation();
			sceneLoads.Add(new KeyValuePair<string, LoadSceneMode>(name, mode));
			sceneLoadOps.Add(op);
			return op;
		}

		private static void LoadNow(string name, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				foreach (GameObject go in objects.ToArray()) {
					if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
				}
				activeScene = name;
			}
			deferDepth++;
			try {
				if (loaders.TryGetValue(name, out Action build)) build();
			} finally {
				deferDepth--;
			}
			if (deferDepth > 0) return;
			foreach (GameObject go in allObjects) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) AwakeAndEnable(c);
			}
		}

		private static void Collect(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, list);
		}

		private static List<MonoBehaviour> LiveBehaviours() {
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c is MonoBehaviour mb) list.Add(mb);
				}
			}
			return list;
		}

		internal static void AwakeAndEnable(Component c) {
			if (deferDepth > 0 || !(c is Behaviour b) || b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.awoken) {
				b.awoken = true;
				SendLifecycle(b, "Awake");
			}
			if (b.enabledValue && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy) {
				b.enableCalled = true;
				SendLifecycle(b, "OnEnable");
			}
		}

		/// <summary>go has just become active in hierarchy: Awake/OnEnable down its active children.</summary>
		internal static void Activate(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (!go.activeInHierarchy) return;
				AwakeAndEnable(c);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf) Activate(child.gameObject);
			}
		}

		/// <summary>go is no longer active in hierarchy: OnDisable and stop coroutines down its children.</summary>
		internal static void Deactivate(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				if (c is Behaviour b && b.enableCalled) {
					b.enableCalled = false;
					SendLifecycle(b, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf) Deactivate(child.gameObject);
			}
		}

		internal static void DestroyGameObject(GameObject go) {
			if (go.activeInHierarchy) Deactivate(go);
			DestroyTree(go);
			Transform parent = go.transform.parent;
			if (parent != null) parent.children.Remove(go.transform);
		}

		private static void DestroyTree(GameObject go) {
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		internal static void DestroyComponent(Component c) {
			if (c.destroyed) return;
			if (c is MonoBehaviour mb) mb.StopAllCoroutines();
			if (c is Behaviour b) {
				if (b.enableCalled) {
					b.enableCalled = false;
					SendLifecycle(b, "OnDisable");
				}
				if (b.awoken) SendLifecycle(b, "OnDestroy");
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		/// <summary>Calls a parameterless lifecycle method (any access, inherited) on a MonoBehaviour; exceptions are logged.</summary>
		internal static object SendLifecycle(Behaviour b, string method) {
			if (!(b is MonoBehaviour)) return null;
			Type type = b.GetType();
			string key = type.AssemblyQualifiedName + ":" + method;
			if (!messages.TryGetValue(key, out MethodInfo m)) {
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				messages[key] = m;
			}
			if (m == null) return null;
			try {
				return m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}
}
