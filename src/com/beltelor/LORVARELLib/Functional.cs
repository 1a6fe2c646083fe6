/*
 * Provides Fn and Act delegates, Act chaining, an Option value type, tuples and the F factories
 * that build them. Option is a struct, so default(Option<A>) equals F.none and an Option can't be
 * null. Each combinator checks isDefined before touching the value.
 */
using System;

namespace com.beltelor.LORVARELLib.Functional {
	public delegate B Fn<A, B>(A a);
	public delegate void Act();

	public static class ActExts {
		public static Act andThen(this Act first, Act second) {
			return () => { first(); second(); };
		}
	}

	public struct Option<A> {
		readonly A value;
		public readonly bool isDefined;

		/// <summary>
		/// Internal, so other assemblies build defined Options through F.some; some(null) is still
		/// defined.
		/// </summary>
		internal Option(A value) {
			this.value = value;
			isDefined = true;
		}

		public bool isEmpty { get { return !isDefined; } }

		public void each(Action<A> f) {
			if (isDefined) f(value);
		}

		public Option<A> tap(Action<A> f) {
			each(f);
			return this;
		}

		public Option<B> map<B>(Fn<A, B> f) {
			return isDefined ? F.some(f(value)) : F.none<B>();
		}

		public Option<B> flatMap<B>(Fn<A, Option<B>> f) {
			return isDefined ? f(value) : F.none<B>();
		}

		/// <summary>
		/// Only the chosen branch runs, so ifEmpty may throw, which getInt and getString rely on.
		/// </summary>
		public B fold<B>(Func<B> ifEmpty, Fn<A, B> ifDefined) {
			return isDefined ? ifDefined(value) : ifEmpty();
		}

		public void voidFold(Action ifEmpty, Action<A> ifDefined) {
			if (isDefined) ifDefined(value);
			else ifEmpty();
		}

		public A getOrElse(A orElse) {
			return isDefined ? value : orElse;
		}

		public override string ToString() {
			return isDefined ? "Some(" + value + ")" : "None";
		}
	}

	public class Tpl<A, B> {
		public readonly A _1;
		public readonly B _2;
		public Tpl(A a, B b) { _1 = a; _2 = b; }
	}

	public class Tpl<A, B, C> : Tpl<A, B> {
		public readonly C _3;
		public Tpl(A a, B b, C c) : base(a, b) { _3 = c; }
	}

	public static class F {
		public static Option<A> some<A>(A value) { return new Option<A>(value); }
		public static Option<A> none<A>() { return new Option<A>(); }
		public static Tpl<A, B> t<A, B>(A a, B b) { return new Tpl<A, B>(a, b); }
		public static Tpl<A, B, C> t<A, B, C>(A a, B b, C c) { return new Tpl<A, B, C>(a, b, c); }

		/// <summary>
		/// For example, arrayFill(3, i =&gt; i * i) gives {0, 1, 4}; a negative size throws.
		/// </summary>
		public static A[] arrayFill<A>(int size, Fn<int, A> fill) {
			var array = new A[size];
			for (var i = 0; i < size; i++) array[i] = fill(i);
			return array;
		}
	}
}
