// Stand-in for Unity's UnityEngine.GameObject (plain C#, no engine).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	/// <summary>An object in the scene: a Transform plus components, active or not.</summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keepOnLoad;
		private Transform transformValue;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) {
			this.name = name;
			transformValue = new Transform { gameObject = this };
			components.Add(transformValue);
			EngineHost.objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy {
			get {
				if (destroyed) return false;
				for (Transform t = transformValue; t != null; t = t.parent) {
					if (!t.gameObject.activeSelfValue) return false;
				}
				return true;
			}
		}

		/// <summary>Activation runs Awake/OnEnable; deactivation runs OnDisable and stops coroutines.</summary>
		public void SetActive(bool value) {
			if (destroyed || activeSelfValue == value) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			bool after = activeInHierarchy;
			if (before == after) return;
			if (after) EngineHost.Activate(this);
			else EngineHost.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds a component; Awake and OnEnable run at once when active (deferred inside a scene loader).</summary>
		public Component AddComponent(Type type) {
			if (type == typeof(Transform)) return transformValue;
			if (type == typeof(RectTransform)) return UseRectTransform();
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy) EngineHost.AwakeAndEnable(c);
			return c;
		}

		internal RectTransform UseRectTransform() {
			if (transformValue is RectTransform existing) return existing;
			var rt = new RectTransform { gameObject = this };
			Transform old = transformValue;
			old.CopyTo(rt);
			rt.parentTransform = old.parentTransform;
			rt.children.AddRange(old.children);
			foreach (Transform child in rt.children) child.parentTransform = rt;
			if (old.parentTransform != null) {
				List<Transform> siblings = old.parentTransform.children;
				siblings[siblings.IndexOf(old)] = rt;
			}
			components[0] = rt;
			transformValue = rt;
			old.destroyed = true;
			return rt;
		}

		/// <summary>First component that is a T (class or interface), or null.</summary>
		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T match) return match;
			}
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T[] GetComponents<T>() {
			var found = new List<T>();
			foreach (Component c in components) {
				if (c is T match) found.Add(match);
			}
			return found.ToArray();
		}

		/// <summary>Depth first over this object (even when inactive, as the scripts rely on) and its children; inactive children only with includeInactive.</summary>
		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found) {
			foreach (Component c in go.components) {
				if (c is T match) found.Add(match);
			}
			foreach (Transform child in go.transform.children) {
				if (includeInactive || child.gameObject.activeSelf) CollectInChildren(child.gameObject, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>() {
			for (Transform t = transformValue; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		/// <summary>Active object with that name, or null.</summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in EngineHost.allObjects) {
				// Only exact names match here. Unity's GameObject.Find also treats a name
				// containing '/' as a path through the hierarchy, and this stub does not.
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		public void SendMessage(string methodName) {
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value) {
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		/// <summary>Calls methodName (with value, or without arguments) on every MonoBehaviour of this active object.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			bool received = false;
			if (activeInHierarchy) {
				foreach (Component c in components.ToArray()) {
					if (!(c is MonoBehaviour) || c.destroyed) continue;
					MethodInfo m = FindMessage(c.GetType(), methodName, value);
					if (m == null) continue;
					received = true;
					try {
						m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		private static MethodInfo FindMessage(Type type, string methodName, object value) {
			MethodInfo withoutArgs = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != methodName) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
					if (ps.Length == 0 && withoutArgs == null) withoutArgs = m;
				}
			}
			return withoutArgs;
		}
	}
}
