using System.Collections.Generic;
using UnityEngine;

public static class Geometry {
	const float eps = 1e-4f;

	static float Cross(Vector2 a, Vector2 b) {
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// The point where segments a1-a2 and b1-b2 meet, ends included; null when they don't meet or
	/// run parallel.
	/// </summary>
	public static Vector2? Intersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2) {
		var r = a2 - a1;
		var s = b2 - b1;
		var denom = Cross(r, s);
		// Relative to the lengths, so that float noise on collinear segments reads as parallel.
		if (Mathf.Abs(denom) < 1e-5f * r.magnitude * s.magnitude) {
			return null;
		}
		var t = Cross(b1 - a1, s) / denom;
		var u = Cross(b1 - a1, r) / denom;
		if (t < 0 || t > 1 || u < 0 || u > 1) {
			return null;
		}
		return a1 + r * t;
	}

	/// <summary>Signed area: positive for a counter-clockwise polygon.</summary>
	public static float Area(List<Vector2> poly) {
		var sum = 0f;
		for (var i = 0; i < poly.Count; i++) {
			sum += Cross(poly[i], poly[(i + 1) % poly.Count]);
		}
		return sum / 2;
	}

	/// <summary>Drops points that repeat the one before, the last against the first too.</summary>
	public static List<Vector2> RemoveDuplicatesInPoly(List<Vector2> poly) {
		var result = new List<Vector2>();
		foreach (var p in poly) {
			if (result.Count == 0 || Vector2.Distance(result[result.Count - 1], p) > eps) {
				result.Add(p);
			}
		}
		while (result.Count > 1 && Vector2.Distance(result[0], result[result.Count - 1]) <= eps) {
			result.RemoveAt(result.Count - 1);
		}
		return result;
	}

	public static List<Vector2> GenerateCircle(Vector2 center, float radius) {
		var circle = new List<Vector2>();
		for (var i = 0; i < 32; i++) {
			circle.Add(center + AngleToVector(i * Mathf.PI * 2 / 32) * radius);
		}
		return circle;
	}

	public static float PointSegmentDistance(Vector2 a, Vector2 b, Vector2 p) {
		var ab = b - a;
		var lengthSq = Vector3.Dot(ab, ab);
		if (lengthSq < 1e-12f) {
			return Vector2.Distance(a, p);
		}
		var t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
		return Vector2.Distance(a + ab * t, p);
	}

	/// <summary>Even-odd test of a ray to the right of p.</summary>
	public static bool ContainsPoint(this List<Vector2> poly, Vector2 p) {
		var inside = false;
		for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) {
			if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
				p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) {
				inside = !inside;
			}
		}
		return inside;
	}

	public static bool PointIsOnSegment(this Vector2 a, Vector2 b, Vector2 p) {
		return PointSegmentDistance(a, b, p) <= eps;
	}

	public static Quaternion AngleToQuaternion(float angle) {
		return Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.forward);
	}

	public static Vector2 AngleToVector(float angle) {
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
	}

	public static float VectorToAngle(Vector2 v) {
		return Mathf.Atan2(v.y, v.x);
	}

	public static float RandomAngle() {
		return Random.value * Mathf.PI * 2;
	}
}
