/*
 * Shuffles lists in place using one shared generator.
 */
using System;
using System.Collections.Generic;

namespace GameCommon {
	public static class RandomUtils {
		private static readonly Random random = new Random();

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates).
		/// </summary>
		public static void ShuffleList<T>(IList<T> list) {
			for (int i = list.Count - 1; i > 0; i--) {
				// Next(i + 1) picks j in 0..i, so an element may stay in place.
				int j = random.Next(i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
