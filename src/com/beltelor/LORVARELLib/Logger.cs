/*
 * Prefixes each message with [DEBUG] and passes it to Unity's Debug.Log.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
	public static class Log {
		public static void debug(string message) {
			Debug.Log("[DEBUG] " + message);
		}
	}
}
