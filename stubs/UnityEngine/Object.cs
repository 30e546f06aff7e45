// Stand-in for Unity's UnityEngine.Object (plain C#, no engine): names, Destroy, Instantiate, DontDestroyOnLoad, "fake null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	/// <summary>Base of every engine object; compares equal to null once destroyed.</summary>
	public class Object {
		private string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object exists) {
			return !IsNull(exists);
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		private static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		/// <summary>Destroys a GameObject (with its children), a Component or an asset at once.</summary>
		public static void Destroy(Object obj) {
			if (IsNull(obj)) return;
			// An object that is neither a GameObject nor a Component is marked destroyed at once
			// here, so it equals null straight after the call, whereas Unity's Destroy takes
			// effect only after the current Update loop.
			if (obj is GameObject go) EngineHost.DestroyGameObject(go);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component c) EngineHost.DestroyComponent(c);
			else obj.destroyed = true;
		}

		/// <summary>Keeps the root of the object's hierarchy when a scene is loaded.</summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			Transform root = go.transform;
			while (root.parent != null) root = root.parent;
			root.gameObject.keepOnLoad = true;
		}

		/// <summary>First active component of type T in any live object, or null.</summary>
		public static T FindObjectOfType<T>() where T : Object {
			foreach (GameObject go in EngineHost.allObjects) {
				if (!go.activeInHierarchy) continue;
				T c = go.GetComponent<T>();
				if (c != null) return c;
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object {
			return Instantiate(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return Instantiate(original, parent, false);
		}

		/// <summary>
		/// Clones the hierarchy of a GameObject or Component: serialized fields are copied and
		/// references into the cloned hierarchy point at the clones. Assets are copied shallowly.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) {
				// MemberwiseClone leaves reference-type fields shared with the original, whereas
				// Unity's Instantiate of an asset such as a ScriptableObject copies its serialized
				// fields by value, so nested serializable objects and lists are not shared.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone;
			EngineHost.deferDepth++;
			try {
				clone = CloneTree(source, map);
				clone.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map) {
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, true);
				}
				clone.transform.SetParent(parent, worldPositionStays);
			} finally {
				EngineHost.deferDepth--;
			}
			if (EngineHost.deferDepth == 0 && clone.activeInHierarchy) EngineHost.Activate(clone);
			return (T)map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			var go = new GameObject(source.name);
			go.activeSelfValue = source.activeSelf;
			map[source] = go;
			if (source.transform is RectTransform) go.UseRectTransform();
			source.transform.CopyTo(go.transform);
			map[source.transform] = go.transform;
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) {
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.transform.parentTransform = go.transform;
				go.transform.children.Add(childClone.transform);
			}
			return go;
		}

		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, bool component) {
			for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				if (component && (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component))) break;
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType))) continue;
					f.SetValue(target, CloneValue(f.GetValue(source), map));
				}
			}
		}

		private static bool Serialized(Type t) {
			// Any struct counts as serialized here and is copied whole, whereas Unity keeps a
			// custom struct field only when the struct is marked Serializable.
			if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t == typeof(string)) return true;
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			return CustomSerializable(t);
		}

		private static bool CustomSerializable(Type t) {
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t);
		}

		private static object CloneValue(object value, Dictionary<Object, Object> map) {
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string) return value;
			if (value is Array array) {
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(CloneValue(item, map));
				return copy;
			}
			if (CustomSerializable(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
				object copy = Activator.CreateInstance(t, true);
				CopyFields(value, copy, map, false);
				return copy;
			}
			return value;
		}
	}
}
