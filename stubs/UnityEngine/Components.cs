// Stand-in for the Unity engine (UnityEngine): rendering, audio and effects keep their state only;
// the 2D physics is a minimal one (bodies move, circles bounce off edges).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];

		public void Clear() {
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
		}

		/// <summary>
		/// Empty here; Unity computes the normals and bounds from the vertices.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class Renderer : Component {
		Material _material;
		public Material material { get => _material ??= new Material(); set => _material = value; }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
	}

	public class Material : Object {
		public Color color = Color.white;
		readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		public void SetTexture(int id, Texture texture) { textures[id] = texture; }
		public Texture mainTexture => textures.TryGetValue(Shader.PropertyToID("_MainTex"), out var texture) ? texture : null;
		public void SetFloat(int id, float value) { floats[id] = value; }
	}

	public class Texture : Object { }

	public class Sprite : Object { }

	public class PhysicsMaterial2D : Object { }

	public static class Shader {
		public static int PropertyToID(string name) => name.GetHashCode();
	}

	public class Animator : Behaviour {
		public string state;
		public void Play(string stateName) { state = stateName; }
	}

	public class ParticleEmitter : Component {
		public bool emit;
		public void Simulate(float seconds) { }
	}

	public class ParticleSystem : Component {
		public bool enableEmission = true;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, even for a clip that does not loop, whereas Unity
		/// clears it once the clip ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip shot) { }
	}

	public static class AudioListener {
		public static bool pause;
	}

	/// <summary>
	/// No gravity acts here, and contacts move a body without touching its velocity, while Unity
	/// pulls bodies down by default and its solver changes velocity on impact.
	/// </summary>
	public class Rigidbody2D : Component {
		internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
		public Vector2 velocity;
		public Rigidbody2D() { all.Add(this); }
	}

	public class Collider2D : Behaviour {
		public PhysicsMaterial2D sharedMaterial;
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
	}

	public class EdgeCollider2D : Collider2D {
		internal static readonly List<EdgeCollider2D> all = new List<EdgeCollider2D>();
		public Vector2[] points = { Vector2.zero, new Vector2(1, 0) };
		public EdgeCollider2D() { all.Add(this); }
	}

	public struct ContactPoint2D {
		public Vector2 normal;
	}

	public class Collision2D {
		public ContactPoint2D[] contacts;
	}

	static class Physics2D {
		static HashSet<(Rigidbody2D, EdgeCollider2D)> touching = new HashSet<(Rigidbody2D, EdgeCollider2D)>();

		static bool Live(Component c) => c && !c.gameObject.isAsset && c.gameObject.activeInHierarchy;

		internal static void Step(float dt) {
			Rigidbody2D.all.RemoveAll(b => b.destroyed);
			EdgeCollider2D.all.RemoveAll(e => e.destroyed);
			var now = new HashSet<(Rigidbody2D, EdgeCollider2D)>();
			foreach (var body in Rigidbody2D.all.Where(Live).ToList()) {
				var t = body.transform;
				t.position += (Vector3)(body.velocity * dt);
				var circle = body.GetComponent<CircleCollider2D>();
				if (!circle) continue;
				var r = circle.radius * t.localScale.x;
				foreach (var edge in EdgeCollider2D.all.Where(e => Live(e) && e.gameObject != body.gameObject)) {
					// Flying bodies pass over obstacles.
					if (body.gameObject.layer == 9 && edge.gameObject.layer == 10) continue;
					Vector2? contact = null;
					for (var i = 0; i < edge.points.Length - 1; i++) {
						Vector2 a = edge.transform.TransformPoint(edge.points[i]);
						Vector2 b = edge.transform.TransformPoint(edge.points[i + 1]);
						Vector2 c = t.position;
						var ab = b - a;
						var k = Mathf.Clamp01(Vector3.Dot(c - a, ab) / Mathf.Max(Vector3.Dot(ab, ab), 1e-12f));
						var q = a + ab * k;
						var d = Vector2.Distance(c, q);
						if (d >= r || d < 1e-6f) continue;
						var normal = (c - q) / d;
						t.position = new Vector3(q.x + normal.x * r, q.y + normal.y * r, t.position.z);
						contact ??= normal;
					}
					// One call per body and collider when they start touching, however many segments meet.
					if (contact == null) continue;
					now.Add((body, edge));
					if (touching.Contains((body, edge))) continue;
					var hit = new Collision2D { contacts = new[] { new ContactPoint2D { normal = contact.Value } } };
					// Only the moving body's scripts get the call, and never OnCollisionStay2D or
					// OnCollisionExit2D; Unity sends the message to both objects.
					foreach (var m in body.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(m, "OnCollisionEnter2D", hit);
				}
			}
			touching = now;
		}
	}
}
