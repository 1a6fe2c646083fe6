// Stand-in for the Go tween library (Go, GoTweenConfig, GoTween, ...): tweens run each frame on
// scaled time, with delays, eases, properties by name and completion handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GoEaseType { Linear, CubicIn }

public enum GoLookAtType { None }

public class GoSpline {
	internal readonly Vector3[] points;
	public GoSpline(Vector3[] points) { this.points = points; }

	// Straight segments through the points, by length.
	internal Vector3 At(float k) {
		// Always straight segments, whereas Go's GoSpline fits a curve to the points unless it is
		// built for straight lines.
		var lengths = points.Skip(1).Select((p, i) => Vector3.Distance(points[i], p)).ToArray();
		var along = k * lengths.Sum();
		for (var i = 0; i < lengths.Length; i++) {
			if (along <= lengths[i] && lengths[i] > 0) return Vector3.Lerp(points[i], points[i + 1], along / lengths[i]);
			along -= lengths[i];
		}
		return points[points.Length - 1];
	}
}

public class GoTweenConfig {
	// Each property is made for a target: its start is read when the tween starts, then it is
	// set for each eased fraction.
	internal readonly List<Func<object, (Action start, Action<float> apply)>> properties = new List<Func<object, (Action, Action<float>)>>();
	internal float delay;
	internal GoEaseType? easeType;
	internal Action<GoTween> completed;

	GoTweenConfig Add<T>(Func<object, T> get, Action<object, T> set, Func<T, T> end, Func<T, T, float, T> lerp) {
		properties.Add(target => {
			var from = default(T);
			return (() => from = get(target), k => set(target, lerp(from, end(from), k)));
		});
		return this;
	}

	public GoTweenConfig position(Vector3 end, bool relative = false) =>
		Add(t => ((Transform)t).position, (t, v) => ((Transform)t).position = v, from => relative ? from + end : end, Vector3.Lerp);

	public GoTweenConfig localRotation(Quaternion end, bool relative = false) =>
		Add(t => ((Transform)t).localRotation, (t, v) => ((Transform)t).localRotation = v, from => relative ? from * end : end, Quaternion.Slerp);

	public GoTweenConfig scale(Vector3 end, bool relative = false) =>
		Add(t => ((Transform)t).localScale, (t, v) => ((Transform)t).localScale = v, from => relative ? from + end : end, Vector3.Lerp);

	public GoTweenConfig scale(float end, bool relative = false) => scale(Vector3.one * end, relative);

	public GoTweenConfig positionPath(GoSpline path, bool relative = false, GoLookAtType lookAt = GoLookAtType.None) =>
		Add(t => ((Transform)t).position, (t, v) => ((Transform)t).position = v, from => from,
			(from, _, k) => new GoSpline(path.points.Select(p => relative ? from + p : p).ToArray()).At(k));

	public GoTweenConfig floatProp(string name, float end, bool relative = false) =>
		Add(t => (float)Property(t, name).GetValue(t), (t, v) => Property(t, name).SetValue(t, v), from => relative ? from + end : end, Mathf.Lerp);

	public GoTweenConfig vector3Prop(string name, Vector3 end, bool relative = false) =>
		Add(t => (Vector3)Property(t, name).GetValue(t), (t, v) => Property(t, name).SetValue(t, v), from => relative ? from + end : end, Vector3.Lerp);

	static System.Reflection.PropertyInfo Property(object target, string name) => target.GetType().GetProperty(name);

	public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType ease) { easeType = ease; return this; }
	public GoTweenConfig onComplete(Action<GoTween> handler) { completed += handler; return this; }
}

public class GoTween {
	internal readonly object target;
	readonly float duration;
	readonly GoTweenConfig config;
	readonly GoEaseType ease;
	readonly List<(Action start, Action<float> apply)> properties;
	float elapsed;
	bool started;

	internal GoTween(object target, float duration, GoTweenConfig config) {
		this.target = target;
		this.duration = duration;
		this.config = config;
		ease = config.easeType ?? Go.defaultEaseType;
		properties = config.properties.Select(p => p(target)).ToList();
	}

	/// <summary>
	/// Adds to the shared config's handlers, so every tween built from that config runs it; Go's
	/// setOnCompleteHandler replaces the handler of this tween alone.
	/// </summary>
	public GoTween setOnCompleteHandler(Action<GoTween> handler) {
		config.completed += handler;
		return this;
	}

	// Returns true once the tween is over.
	internal bool Advance(float dt) {
		if (target is UnityEngine.Object o && !o) return true;
		elapsed += dt;
		if (elapsed < config.delay) return false;
		if (!started) {
			started = true;
			properties.ForEach(p => p.start());
		}
		var k = duration <= 0 ? 1 : Mathf.Clamp01((elapsed - config.delay) / duration);
		var eased = ease == GoEaseType.CubicIn ? k * k * k : k;
		properties.ForEach(p => p.apply(eased));
		if (k < 1) return false;
		config.completed?.Invoke(this);
		return true;
	}
}

public static class Go {
	static readonly List<GoTween> tweens = new List<GoTween>();
	static GoRunner runner;
	public static GoEaseType defaultEaseType = GoEaseType.Linear;

	public static GoTween to(object target, float duration, GoTweenConfig config) {
		if (!runner) runner = new GameObject("Go").AddComponent<GoRunner>();
		var tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target) { tweens.RemoveAll(t => ReferenceEquals(t.target, target)); }

	internal static void Update() {
		foreach (var t in tweens.ToList())
			if (tweens.Contains(t) && t.Advance(Time.deltaTime)) tweens.Remove(t);
	}

	public static GoTween scaleFrom(this Transform transform, float duration, Vector3 from) {
		var end = transform.localScale;
		transform.localScale = from;
		return to(transform, duration, new GoTweenConfig().scale(end));
	}
}

class GoRunner : MonoBehaviour {
	void Update() => Go.Update();
}
