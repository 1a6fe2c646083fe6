/*
 * Implements a mutable observable value. RxVal keeps its observers in a list, replays the current
 * value to each new subscriber, and pushes every assignment to all of them. Disposing a
 * subscription removes its observer. RxExts wraps a plain callback as an observer whose error and
 * completion calls do nothing.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Reactive {
	/// <summary>A value that tells its observers of every change, starting with the current one.</summary>
	public interface IRxVal<A> : IObservable<A> {
		A value { get; set; }
	}

	public class RxVal<A> : IRxVal<A> {
		A current;
		readonly List<IObserver<A>> observers = new List<IObserver<A>>();

		public RxVal(A initial) { current = initial; }

		public A value {
			get { return current; }
			set {
				current = value;
				// Iterates a copy so that observers may subscribe or dispose during notification;
				// equal values are pushed too, since there is no change check.
				foreach (var o in observers.ToArray()) o.OnNext(value);
			}
		}

		public IDisposable Subscribe(IObserver<A> observer) {
			observers.Add(observer);
			observer.OnNext(current);
			return new Subscription(() => observers.Remove(observer));
		}

		class Subscription : IDisposable {
			readonly Action dispose;
			public Subscription(Action dispose) { this.dispose = dispose; }
			public void Dispose() { dispose(); }
		}
	}

	public static class RxExts {
		public static IDisposable subscribe<A>(this IObservable<A> observable, Action<A> onNext) {
			return observable.Subscribe(new Observer<A>(onNext));
		}

		class Observer<A> : IObserver<A> {
			readonly Action<A> onNext;
			public Observer(Action<A> onNext) { this.onNext = onNext; }
			public void OnNext(A value) { onNext(value); }
			public void OnError(Exception error) { }
			public void OnCompleted() { }
		}
	}
}
