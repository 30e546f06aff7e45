// Stand-in for Unity's Component, Behaviour, MonoBehaviour, CanvasGroup, Animator and audio components (plain C#, no engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>Something attached to a GameObject.</summary>
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name {
			get { return gameObject != null ? gameObject.name : base.name; }
			set { if (gameObject != null) gameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			gameObject.SendMessage(methodName, value, options);
		}
	}

	/// <summary>A component that can be enabled; OnEnable/OnDisable follow enabled while the object is active.</summary>
	public class Behaviour : Component {
		internal bool enabledValue = true;
		internal bool awoken;
		internal bool enableCalled;
		internal bool started;

		public bool enabled {
			get { return enabledValue; }
			set {
				if (enabledValue == value) return;
				enabledValue = value;
				if (!awoken || destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
				if (value && !enableCalled) {
					enableCalled = true;
					EngineHost.SendLifecycle(this, "OnEnable");
				} else if (!value && enableCalled) {
					enableCalled = false;
					EngineHost.SendLifecycle(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledValue && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
		}
	}

	/// <summary>Base of scripts: lifecycle messages by name, and coroutines.</summary>
	public class MonoBehaviour : Behaviour {
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Runs the routine to its first yield now; null (with an error logged) when the object is inactive.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (destroyed || !gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.routine == routine) c.Stop();
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.owner == this) routine.Stop();
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) c.Stop();
		}
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	/// <summary>Records the state last played; no animation runs.</summary>
	public class Animator : Behaviour {
		public string lastPlayedState { get; private set; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			// layer and normalizedTime are ignored here; Unity uses them to choose the layer and
			// the start point.
			lastPlayedState = stateName;
		}
	}

	/// <summary>Sound data; nothing is heard. A clip without loop stops after clip.length game seconds.</summary>
	public sealed class AudioSource : Behaviour {
		private bool playing;
		private float playStart;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying {
			// The duration ignores pitch, while in Unity a higher pitch ends the clip sooner.
			get { return playing && (loop || clip == null || clip.length <= 0f || Time.time - playStart < clip.length); }
		}

		public void Play() {
			playing = true;
			playStart = Time.time;
		}

		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		/// <summary>
		/// Empty: the clip and volumeScale are ignored, whereas Unity plays the clip once over the
		/// current sound.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {}
	}

	public sealed class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
