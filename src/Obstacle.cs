/*
 * Builds a child object holding an edge collider along the given points, and tests segments
 * against the same polyline edge by edge.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class Obstacle
{
	public List<Vector2> points;
	public GameObject go;

	public Obstacle(List<Vector2> points, GameObject parent)
	{
		this.points = points;

		go = new GameObject();
		go.layer = Layer.OBSTACLES;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;

		EdgeCollider2D col = go.AddComponent<EdgeCollider2D>();
		col.points = points.ToArray();
		col.sharedMaterial = Game.physicsMaterial;
	}

	// Returns the first intersection point that is found with the obstacle
	public Vector2? IntersectsSegmentResult(Vector2 p1, Vector2 p2)
	{
		// Each pair of consecutive points is one edge; fewer than two points means no edges and a
		// null result.
		for (int i = 0; i < points.Count - 1; i++)
		{
			Vector2? intersect = Geometry.Intersection(p1, p2, points[i], points[i + 1]);
			if (intersect.HasValue)
				return intersect;
		}
		return null;
	}

	public void Destroy()
	{
		GameObject.Destroy(go);
	}
}
