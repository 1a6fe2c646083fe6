using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
	public interface Future<A> {
		/// <summary>Runs f with the value once it is there, at once when it already is.</summary>
		void onSuccess(Action<A> f);
	}

	public class FutureImpl<A> : Future<A> {
		bool completed;
		A value;
		readonly List<Action<A>> listeners = new List<Action<A>>();

		public void onSuccess(Action<A> f) {
			if (completed) f(value);
			else listeners.Add(f);
		}

		public void completeSuccess(A value) {
			if (completed) throw new InvalidOperationException("Future completed twice");
			this.value = value;
			completed = true;
			foreach (var f in listeners) f(value);
			listeners.Clear();
		}
	}

	/// <summary>Coroutines for code that has no MonoBehaviour of its own.</summary>
	public static class ASync {
		static MonoBehaviour runner;

		public static Coroutine StartCoroutine(IEnumerator routine) {
			if (!runner) {
				var go = new GameObject("ASync");
				runner = go.AddComponent<MonoBehaviour>();
			}
			return runner.StartCoroutine(routine);
		}

		public static Coroutine WithDelay(float seconds, Action act) {
			return StartCoroutine(Delayed(seconds, act));
		}

		static IEnumerator Delayed(float seconds, Action act) {
			yield return new WaitForSeconds(seconds);
			act();
		}
	}
}
