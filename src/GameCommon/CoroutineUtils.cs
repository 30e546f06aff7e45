using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
	public static class CoroutineUtils {
		/// <summary>
		/// Runs routine on owner. An exception thrown by it, or by any IEnumerator it yields
		/// (nested to any depth), ends it and is passed to onException instead of being logged.
		/// </summary>
		public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Action<Exception> onException) {
			return owner.StartCoroutine(Guarded(routine, onException));
		}

		/// <summary>
		/// Waits while any of the coroutines is still running.
		/// </summary>
		public static IEnumerator WhileAny(Coroutine[] coroutines) {
			foreach (Coroutine coroutine in coroutines) {
				yield return coroutine;
			}
		}

		/// <summary>
		/// Starts every routine on owner at once, and waits while any of them is still running.
		/// </summary>
		public static IEnumerator WhileAny(MonoBehaviour owner, params IEnumerator[] routines) {
			var coroutines = new Coroutine[routines.Length];
			for (int i = 0; i < routines.Length; i++) {
				coroutines[i] = owner.StartCoroutine(routines[i]);
			}
			return WhileAny(coroutines);
		}

		/// <summary>
		/// Steps the routine itself, running yielded IEnumerators inline, so every step is inside
		/// the try; any other yielded value is passed on to the engine.
		/// </summary>
		private static IEnumerator Guarded(IEnumerator routine, Action<Exception> onException) {
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			while (stack.Count > 0) {
				bool moved;
				try {
					moved = stack.Peek().MoveNext();
				} catch (Exception e) {
					onException(e);
					yield break;
				}
				if (!moved) {
					stack.Pop();
				} else if (stack.Peek().Current is IEnumerator nested) {
					stack.Push(nested);
				} else {
					yield return stack.Peek().Current;
				}
			}
		}
	}
}
