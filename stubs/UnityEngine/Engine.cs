// Stand-in for the Unity engine (UnityEngine): the frame loop, coroutines, time, input, screen,
// camera, resources and player preferences. Lifecycle methods are found by name, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Xml;

namespace UnityEngine {
	static class Engine {
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static float fixedAccumulator;
		const float fixedDeltaTime = 0.02f;

		internal static void Call(Component c, string method, params object[] args) {
			var key = (c.GetType(), method);
			if (!methods.TryGetValue(key, out var m)) {
				m = null;
				for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, args.Select(a => a.GetType()).ToArray(), null);
				methods[key] = m;
			}
			// As in Unity, an exception is logged and the frame goes on.
			try {
				m?.Invoke(c, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		internal static void Register(MonoBehaviour b) {
			behaviours.Add(b);
			if (!Resources.building) Awake(b);
		}

		/// <summary>
		/// Awake runs here even when the object is inactive, while Unity waits until the object is
		/// first active.
		/// </summary>
		internal static void Awake(MonoBehaviour b) {
			if (b.awoken) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		internal static void Frame(float dt) {
			Time.realtimeSinceStartup += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= fixedDeltaTime) {
				fixedAccumulator -= fixedDeltaTime;
				// Time.deltaTime keeps the frame's value during FixedUpdate, unlike Unity, where
				// it reads the fixed step there.
				foreach (var b in behaviours.ToList().Where(b => b.started && Runs(b))) Call(b, "FixedUpdate");
				Physics2D.Step(fixedDeltaTime);
				Resume(c => c.waitingFor is WaitForFixedUpdate);
			}
			foreach (var b in behaviours.ToList().Where(Runs)) {
				if (!b.started) {
					b.started = true;
					Call(b, "Start");
				}
				if (Runs(b)) Call(b, "Update");
			}
			Resume(c => c.waitingFor == null
				|| c.waitingFor is WaitForSeconds && Time.time >= c.resumeAt
				|| c.waitingFor is WWW www && www.isDone
				|| c.waitingFor is Coroutine inner && inner.done);
			GUI.drawn.Clear();
			foreach (var b in behaviours.ToList().Where(Runs)) Call(b, "OnGUI");
			Input.keysDown.Clear();
			// No LateUpdate, OnEnable, OnDisable or OnDestroy is ever called in this stub, though
			// Unity calls all of them.
			DestroyQueued();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var c = new Coroutine { owner = owner };
			c.routines.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner) {
			foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		static void Resume(Func<Coroutine, bool> ready) {
			foreach (var c in coroutines.ToList()) {
				if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy) {
					c.done = true;
					coroutines.Remove(c);
				} else if (ready(c)) {
					Advance(c);
				}
			}
		}

		static void Advance(Coroutine c) {
			while (!c.done) {
				var routine = c.routines.Peek();
				bool more;
				try {
					more = routine.MoveNext();
				} catch (Exception e) {
					// A coroutine that threw ends, as in Unity.
					Debug.LogException(e);
					c.done = true;
					coroutines.Remove(c);
					return;
				}
				if (!more) {
					c.routines.Pop();
					if (c.routines.Count == 0) {
						c.done = true;
						coroutines.Remove(c);
					}
					continue;
				}
				if (routine.Current is IEnumerator nested) {
					c.routines.Push(nested);
					continue;
				}
				c.waitingFor = routine.Current;
				if (c.waitingFor is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static void DestroyQueued() {
			foreach (var o in destroyQueue.ToList()) {
				if (o is GameObject go) {
					go.transform.parent?.children.Remove(go.transform);
					DestroyTree(go);
				} else if (o is Component c) {
					c.destroyed = true;
					c.gameObject.components.Remove(c);
				}
			}
			destroyQueue.Clear();
			behaviours.RemoveAll(b => b.destroyed);
			scene.RemoveAll(go => go.destroyed);
		}

		static void DestroyTree(GameObject go) {
			go.destroyed = true;
			foreach (var c in go.components) c.destroyed = true;
			foreach (var child in go.transform.children) DestroyTree(child.gameObject);
		}
	}

	/// <summary>The host-facing part: what Unity's player does around the game.</summary>
	public static class Host {
		public static void Step(int frames = 1, float dt = 1 / 60f) {
			for (var i = 0; i < frames; i++) Engine.Frame(dt);
		}

		public static void SetPointer(float x, float y, bool pressed) {
			Input.mousePosition = new Vector3(x, y);
			Input.button = pressed;
		}

		// The key counts as pressed during the next frame only.
		public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }

		public static void SetScreenSize(int width, int height) {
			Screen.width = width;
			Screen.height = height;
		}

		/// <summary>The GUI toggles drawn in the last frame, by text, with their values.</summary>
		public static IReadOnlyDictionary<string, bool> toggles => GUI.drawn;

		// The next draw of the toggle with this text returns the other value.
		public static void ClickToggle(string text) { GUI.clicked.Add(text); }
	}

	public static class Time {
		public static float time, deltaTime, realtimeSinceStartup;
		public static float timeScale = 1;
	}

	public enum KeyCode { Escape }

	public static class Input {
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static bool button;
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Only button 0 is known here; Unity also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int index) => index == 0 && button;
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
	}

	public enum ScreenOrientation { Portrait, Landscape }

	public static class Screen {
		/// <summary>
		/// Fixed sizes that change only through Host.SetScreenSize, where Unity reports the real
		/// window.
		/// </summary>
		public static int width = 480, height = 800;
		public static float dpi = 160;
		public static ScreenOrientation orientation;
		public static int sleepTimeout;
	}

	public class Camera : Behaviour {
		static readonly List<Camera> all = new List<Camera>();
		public float orthographicSize = 5;

		public Camera() { all.Add(this); }

		public static Camera main => all.FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");

		float unitsPerPixel => 2 * orthographicSize / Screen.height;

		/// <summary>
		/// Both conversions treat the camera as orthographic and unrotated, while Unity also
		/// handles rotation and perspective.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			var c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) {
			var c = transform.position;
			return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward);
	}

	public static class Debug {
		/// <summary>
		/// Always true here; Unity answers true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => true;
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
		public static void LogException(Exception exception) => LogError(exception);
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public static class Application {
		public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
		/// <summary>
		/// Only sets the flag; Unity's player exits.
		/// </summary>
		public static void Quit() { quitting = true; }
		/// <summary>Host-facing: set once the game has asked to quit.</summary>
		public static bool quitting { get; private set; }
	}

	public static class GUI {
		public static void Label(Rect position, string text) { }
		internal static readonly Dictionary<string, bool> drawn = new Dictionary<string, bool>();
		internal static readonly HashSet<string> clicked = new HashSet<string>();

		public static bool Toggle(Rect position, bool value, string text) {
			if (clicked.Remove(text)) value = !value;
			return drawn[text] = value;
		}
	}

	// Kept in a JSON file in the working folder.
	public static class PlayerPrefs {
		const string file = "PlayerPrefs.json";
		static Dictionary<string, string> prefs;
		static Dictionary<string, string> Prefs => prefs ??= File.Exists(file)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
			: new Dictionary<string, string>();
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetString(string key, string value) { Prefs[key] = value; }
		/// <summary>
		/// A value stored by SetString that is not a number makes int.Parse throw here, while Unity
		/// keeps ints and strings apart and gives the default.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
		/// <summary>
		/// Nothing reaches the file until Save; Unity also writes the preferences when the
		/// application quits.
		/// </summary>
		public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Prefs));
	}

	// A real HTTP GET; HttpClient honours http_proxy.
	public class WWW {
		/// <summary>
		/// The five-second timeout is this stub's own, and error is a fixed text or the bare status
		/// number rather than Unity's message.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		readonly System.Threading.Tasks.Task<HttpResponseMessage> request;
		string _text;

		public WWW(string url) { request = client.GetAsync(url); }

		public bool isDone => request.IsCompleted;
		public string error => !isDone ? null : request.IsFaulted || request.IsCanceled ? "request failed"
			: request.Result.IsSuccessStatusCode ? null : ((int)request.Result.StatusCode).ToString();
		public string text => _text ??= error == null ? request.Result.Content.ReadAsStringAsync().Result : "";
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	public static class Resources {
		internal static bool loadingAsset, building;
		static readonly Dictionary<(Type, string), Object> assets = new Dictionary<(Type, string), Object>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

		static string FileOf(string path) {
			var dir = Path.GetDirectoryName(Path.Combine(Folder, path));
			return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
		}

		/// <summary>
		/// Assets come from files in a Resources folder beside the program, prefabs from XML,
		/// rather than from Unity's built assets; a missing one is cached as null.
		/// </summary>
		public static T Load<T>(string path) where T : Object {
			var type = typeof(T);
			if (typeof(Component).IsAssignableFrom(type)) return Load<GameObject>(path)?.GetComponent<T>();
			if (assets.TryGetValue((type, path), out var cached)) return (T)cached;
			Object asset = null;
			if (type == typeof(GameObject)) {
				if (File.Exists(Path.Combine(Folder, path + ".xml"))) {
					loadingAsset = true;
					try { asset = Build(path, true); } finally { loadingAsset = false; }
				}
			} else if (FileOf(path) is string file) {
				asset = (T)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
				if (asset is TextAsset t) t.text = File.ReadAllText(file);
			}
			return (T)(assets[(type, path)] = asset);
		}

		internal static GameObject Build(string path, bool asAsset) {
			var doc = new XmlDocument();
			doc.Load(Path.Combine(Folder, path + ".xml"));
			var wasBuilding = building;
			building = true;
			GameObject go;
			try {
				go = Build(doc.DocumentElement, null);
			} finally {
				building = wasBuilding;
			}
			go.prefabPath = path;
			if (!asAsset && !building)
				foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Engine.Awake(b);
			return go;
		}

		static GameObject Build(XmlElement e, Transform parent) {
			var go = new GameObject(e.GetAttribute("name"));
			if (e.HasAttribute("layer")) go.layer = int.Parse(e.GetAttribute("layer"));
			if (e.GetAttribute("active") == "false") go.SetActive(false);
			go.transform.parent = parent;
			foreach (var child in e.ChildNodes.OfType<XmlElement>()) {
				if (child.Name == "GameObject") {
					Build(child, go.transform);
					continue;
				}
				var type = ComponentType(child.Name);
				var c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
				foreach (XmlAttribute a in child.Attributes) Set(c, a.Name, a.Value);
			}
			return go;
		}

		static Type ComponentType(string name) {
			if (!componentTypes.TryGetValue(name, out var type))
				componentTypes[name] = type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
					.First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
			return type;
		}

		// Sets a public field or property from its text in the prefab file.
		static void Set(object target, string member, string text) {
			var f = target.GetType().GetField(member);
			var p = target.GetType().GetProperty(member);
			var type = f?.FieldType ?? p.PropertyType;
			object value = Parse(type, text);
			if (f != null) f.SetValue(target, value);
			else p.SetValue(target, value);
		}

		static object Parse(Type type, string text) {
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			float[] n() => text.Split(',').Select(s => float.Parse(s, inv)).ToArray();
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text.Replace('|', ','));
			if (type == typeof(Vector2)) { var v = n(); return new Vector2(v[0], v[1]); }
			if (type == typeof(Vector3)) { var v = n(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }
			if (type == typeof(Color)) { var v = n(); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1); }
			if (typeof(Object).IsAssignableFrom(type))
				return typeof(Resources).GetMethod("Load").MakeGenericMethod(type).Invoke(null, new object[] { text });
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in text.Split(';')) list.Add(Parse(type.GetGenericArguments()[0], item));
				return list;
			}
			return Convert.ChangeType(text, type, inv);
		}
	}
}
