using System;

namespace com.beltelor.LORVARELLib.Tween {
	/// <summary>Tween targets: a value reached through a getter and a setter, for Go's "value".</summary>
	public static class TF {
		public static Accessor<A> a<A>(Func<A> getter, Action<A> setter) {
			return new Accessor<A>(getter, setter);
		}

		public class Accessor<A> {
			readonly Func<A> getter;
			readonly Action<A> setter;

			public Accessor(Func<A> getter, Action<A> setter) {
				this.getter = getter;
				this.setter = setter;
			}

			public A value {
				get { return getter(); }
				set { setter(value); }
			}
		}
	}
}
