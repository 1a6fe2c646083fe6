/*
 * Adds two extension helpers: a dictionary lookup that gives none for a missing key instead of
 * throwing, and a map that builds a new array of the same length.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
	public static class Exts {
		public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) {
			V value;
			return dict.TryGetValue(key, out value) ? F.some(value) : F.none<V>();
		}

		public static B[] map<A, B>(this A[] array, Fn<A, B> f) {
			var result = new B[array.Length];
			for (var i = 0; i < array.Length; i++) result[i] = f(array[i]);
			return result;
		}
	}
}
