// Stand-in for Unity's coroutine types: Coroutine, yield instructions and AsyncOperation (plain C#, no engine).
using System;
using System.Collections;

namespace UnityEngine {

	public class YieldInstruction {}

	/// <summary>Waits the given game seconds.</summary>
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>Resumes on the next frame.</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction {}

	/// <summary>Runs as a nested coroutine: waits a frame at a time while keepWaiting.</summary>
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() {}
	}

	public sealed class WaitUntil : CustomYieldInstruction {
		private readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	/// <summary>
	/// Pending work a coroutine can yield; it resumes once isDone. Subclasses report completion by
	/// setting isDone (on the main thread, e.g. through EngineHost.Post) or overriding it.
	/// </summary>
	public class AsyncOperation : YieldInstruction {
		public virtual bool isDone { get; protected internal set; }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
	}

	/// <summary>A running coroutine of a MonoBehaviour; yielding it waits until it ends (finished, failed or stopped).</summary>
	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		private bool running;
		private object waitFor;
		private int waitFrame;
		private double waitUntilTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}

		/// <summary>Advances to the next yield that has to wait; an exception is logged and ends the coroutine.</summary>
		internal void Step() {
			if (done || running) return;
			running = true;
			try {
				while (!done) {
					object current;
					try {
						if (!routine.MoveNext()) {
							Finish();
							return;
						}
						current = routine.Current;
					} catch (Exception e) {
						Debug.LogException(e);
						Finish();
						return;
					}
					if (done) return;
					if (current is IEnumerator nested) current = owner.StartCoroutine(nested);
					if (current is Coroutine c && c.done) continue;
					waitFor = current;
					waitFrame = EngineHost.frameCount;
					waitUntilTime = current is WaitForSeconds w ? EngineHost.now + w.seconds - 1e-6 : 0;
					return;
				}
			} finally {
				running = false;
			}
		}

		internal bool Ready() {
			if (waitFor is Coroutine c) return c.done;
			if (waitFor is AsyncOperation op) return op.isDone;
			if (EngineHost.frameCount <= waitFrame) return false;
			return !(waitFor is WaitForSeconds) || EngineHost.now >= waitUntilTime;
		}

		internal void Stop() {
			if (done) return;
			done = true;
			Detach();
		}

		private void Finish() {
			done = true;
			Detach();
			foreach (Coroutine waiting in EngineHost.coroutines.ToArray()) {
				if (!waiting.done && waiting.waitFor == this) waiting.Step();
			}
		}

		private void Detach() {
			owner.coroutines.Remove(this);
			EngineHost.coroutines.Remove(this);
		}
	}
}
