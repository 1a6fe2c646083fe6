// Stand-in for the Unity engine (UnityEngine): objects, components, behaviours and the transform
// hierarchy. No renderer; lifecycle calls come from Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string _name;
		public virtual string name { get => _name; set => _name = value; }

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other && this == other;
		public override int GetHashCode() => base.GetHashCode();

		// Builds a fresh copy from the prefab's file, as Unity copies the prefab.
		public static Object Instantiate(Object original) {
			var go = (original as GameObject) ?? ((Component)original).gameObject;
			// Unlike Unity, which clones any object, including scene objects and their components,
			// this stub only clones a GameObject loaded from a prefab file, or the GameObject of a
			// component loaded that way, and throws for anything else.
			if (go.prefabPath == null) throw new NotSupportedException("only prefabs are instantiated here");
			var clone = Resources.Build(go.prefabPath, false);
			clone.name = go.name + "(Clone)";
			return original is GameObject ? clone : clone.GetComponent(original.GetType());
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var clone = Instantiate(original);
			var t = ((clone as GameObject) ?? ((Component)clone).gameObject).transform;
			t.position = position;
			t.localRotation = rotation;
			return clone;
		}

		/// <summary>The live scene's components of a type (not the loaded prefabs').</summary>
		public static T[] FindObjectsOfType<T>() where T : Component =>
			Engine.scene.SelectMany(go => go.components).OfType<T>().Where(c => c && c.gameObject.activeInHierarchy).ToArray();

		// Takes effect at the end of the frame, as in Unity.
		public static void Destroy(Object o) {
			if (o) Engine.destroyQueue.Add(o);
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset = Resources.loadingAsset;
		internal string prefabPath;
		bool active = true;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			if (!isAsset) Engine.scene.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Here only the flag changes and the setter calls nothing, whereas Unity also calls
		/// OnEnable or OnDisable on the object's behaviours when its active state flips.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b && !isAsset) Engine.Register(b);
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !(c as Component).destroyed);
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			if (!includeInactive && !activeInHierarchy) return found.ToArray();
			found.AddRange(components.OfType<T>().Where(c => !(c as Component).destroyed));
			foreach (var child in transform.children) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			return found.ToArray();
		}

		public Renderer renderer => GetComponent<Renderer>();
		public GameObject gameObject => this;
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Renderer renderer => GetComponent<Renderer>();
		public Collider2D collider2D => GetComponent<Collider2D>();
		public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class Coroutine {
		internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingFor;
		internal float resumeAt;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this);
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForFixedUpdate : YieldInstruction { }

	public class Transform : Component {
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get => _parent;
			set {
				// Keeps the world position, rotation and scale, as Unity does.
				var pos = position;
				var rot = rotation;
				var scale = lossyScale;
				_parent?.children.Remove(this);
				_parent = value;
				_parent?.children.Add(this);
				var ps = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
				localRotation = _parent == null ? rot : Quaternion.Inverse(_parent.rotation) * rot;
				position = pos;
			}
		}

		public Quaternion rotation => _parent == null ? localRotation : _parent.rotation * localRotation;
		Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

		public Vector3 position {
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public Vector3 InverseTransformPoint(Vector3 p) {
			var s = lossyScale;
			var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// Only the names of direct children are compared here, whereas Unity's Transform.Find also
		/// takes a slash-separated path to deeper descendants.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
		public void Rotate(Vector3 axis, float degrees) { localRotation = localRotation * Quaternion.AngleAxis(degrees, axis); }
	}
}
