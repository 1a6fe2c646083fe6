using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MeshGenerator {
	/// <summary>
	/// The slab: its top face at z = 0, triangulated by ear clipping so that concave outlines work,
	/// and its sides down to z = depth. Texture coordinates are the points over height, so that
	/// one texture spans the level whatever is cut off.
	/// </summary>
	public static Mesh Cheese(List<Vector2> input, bool flip, float depth, float height) {
		var n = input.Count;
		var vertices = input.Select(p => (Vector3)p).ToList();
		var uv = input.Select(p => p / height).ToList();
		var triangles = Triangulate(input);
		for (var i = 0; i < n; i++) {
			var a = input[i];
			var b = input[(i + 1) % n];
			var start = vertices.Count;
			vertices.AddRange(new[] { (Vector3)a, (Vector3)b, new Vector3(b.x, b.y, depth), new Vector3(a.x, a.y, depth) });
			uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
			triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
		}
		return Build(vertices, uv, triangles, flip);
	}

	/// <summary>A strip of the given width outside the outline, at depth z.</summary>
	public static Mesh Outline(List<Vector2> input, bool flip, float textureSize, float width, float z) {
		var n = input.Count;
		var vertices = new List<Vector3>();
		var uv = new List<Vector2>();
		var triangles = new List<int>();
		var ccw = Geometry.Area(input) >= 0;
		for (var i = 0; i < n; i++) {
			var a = input[i];
			var b = input[(i + 1) % n];
			var dir = (b - a).normalized;
			var outward = (ccw ? new Vector2(dir.y, -dir.x) : new Vector2(-dir.y, dir.x)) * width;
			var start = vertices.Count;
			vertices.AddRange(new[] { new Vector3(a.x, a.y, z), new Vector3(b.x, b.y, z), (Vector3)(b + outward) + Vector3.forward * z, (Vector3)(a + outward) + Vector3.forward * z });
			uv.AddRange(new[] { a / textureSize, b / textureSize, (b + outward) / textureSize, (a + outward) / textureSize });
			triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
		}
		return Build(vertices, uv, triangles, flip);
	}

	/// <summary>A cut-off piece: its slab and its shadow outline, placed under the cheese.</summary>
	public static GameObject CheeseGo(List<Vector2> p, GameObject polygon, Material mat, Material matShadow, float height) {
		var piece = new GameObject("Piece");
		piece.transform.parent = polygon.transform;
		piece.transform.localPosition = Vector3.zero;
		piece.AddComponent<MeshFilter>().mesh = Cheese(p, false, 1f, height);
		piece.AddComponent<MeshRenderer>().material = mat;

		var shadow = new GameObject("Shadow");
		shadow.transform.parent = piece.transform;
		shadow.transform.localPosition = Vector3.zero;
		shadow.AddComponent<MeshFilter>().mesh = Outline(p, false, 1f, 0.05f, -0.01f);
		shadow.AddComponent<MeshRenderer>().material = matShadow;
		return piece;
	}

	static Mesh Build(List<Vector3> vertices, List<Vector2> uv, List<int> triangles, bool flip) {
		if (flip) {
			for (var i = 0; i < triangles.Count; i += 3) {
				var t = triangles[i];
				triangles[i] = triangles[i + 2];
				triangles[i + 2] = t;
			}
		}
		var mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>Ear clipping: indices of counter-clockwise triangles covering the polygon.</summary>
	static List<int> Triangulate(List<Vector2> poly) {
		var index = Enumerable.Range(0, poly.Count).ToList();
		if (Geometry.Area(poly) < 0) {
			index.Reverse();
		}
		var triangles = new List<int>();
		while (index.Count > 3) {
			var clipped = false;
			for (var i = 0; i < index.Count && !clipped; i++) {
				int a = index[(i + index.Count - 1) % index.Count], b = index[i], c = index[(i + 1) % index.Count];
				if (Cross(poly[a], poly[b], poly[c]) <= 0) {
					continue;
				}
				var ear = index.All(j => j == a || j == b || j == c || !InTriangle(poly[j], poly[a], poly[b], poly[c]));
				if (ear) {
					triangles.AddRange(new[] { a, b, c });
					index.RemoveAt(i);
					clipped = true;
				}
			}
			// Only a degenerate (self-touching) outline has no ear left.
			if (!clipped) {
				break;
			}
		}
		if (index.Count == 3) {
			triangles.AddRange(index);
		}
		return triangles;
	}

	static float Cross(Vector2 a, Vector2 b, Vector2 c) {
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}

	static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c) {
		return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
	}
}
