// Stand-in for Unity's UnityEngine.Events.UnityEvent and UnityAction (runtime listeners only, plain C#).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listener list shared by the event types; Invoke calls a snapshot in adding order.</summary>
	[Serializable]
	public abstract class UnityEventBase<TAction> where TAction : Delegate {
		readonly List<TAction> listeners = new List<TAction>();

		public void AddListener(TAction call) {
			listeners.Add(call);
		}

		/// <summary>Removes every registration of the listener.</summary>
		public void RemoveListener(TAction call) {
			listeners.RemoveAll(l => l.Equals(call));
		}

		public void RemoveAllListeners() {
			listeners.Clear();
		}

		protected TAction[] Snapshot() {
			return listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase<UnityAction> {
		public void Invoke() {
			foreach (UnityAction call in Snapshot()) call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> {
		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in Snapshot()) call(arg0);
		}
	}
}
