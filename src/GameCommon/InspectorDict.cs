using System;
using System.Collections;
using System.Collections.Generic;

namespace GameCommon {
	/// <summary>
	/// A dictionary the inspector can edit: keys[i] maps to values[i], enumerated in list order.
	/// Subclass it with concrete types to serialise it.
	/// </summary>
	[Serializable]
	public class InspectorDict<K, V> : IEnumerable<KeyValuePair<K, V>> {
		public List<K> keys = new List<K>();
		public List<V> values = new List<V>();

		public int Count {
			get { return keys.Count; }
		}

		/// <summary>
		/// Getting a missing key throws KeyNotFoundException; setting one adds it.
		/// </summary>
		public V this[K key] {
			get {
				int index = keys.IndexOf(key);
				if (index < 0) {
					throw new KeyNotFoundException(string.Format("Key not found: {0}", key));
				}
				return values[index];
			}
			set {
				int index = keys.IndexOf(key);
				if (index < 0) {
					keys.Add(key);
					values.Add(value);
				} else {
					values[index] = value;
				}
			}
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
			for (int i = 0; i < keys.Count; i++) {
				yield return new KeyValuePair<K, V>(keys[i], values[i]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
