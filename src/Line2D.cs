/*
 * Places copies of a prefab, loaded by name, along 2D lines as children of a parent object, and
 * keeps them in one list. A segment gets either one sprite at its midpoint or evenly spaced
 * sprites. The other methods recolor the sprites or remove them: all at once, within a circle, or
 * outside a polygon, with polygon removal fading the sprites out before destroying them.
 */
using UnityEngine;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Tween;

public class Line2D
{
	private GameObject obj;
	private List<GameObject> segments = new List<GameObject>();
	private float spacing;
	readonly bool _rotate;
	private GameObject parent;
	
	public Line2D(string name = "line", GameObject parent = null, float spacing = 1, bool rotate = true)
	{
		obj = Resources.Load<GameObject>(name);

		this.parent = parent;
		this.spacing = spacing;
		_rotate = rotate;
	}

	public void SetAlpha(float alpha)
	{
		foreach (var o in segments)
		{
			var c = o.renderer.material.color;
			o.renderer.material.color = new Color(c.r, c.g, c.b, alpha);
		}
	}

	public void Clear()
	{
		foreach (var o in segments)
		{
			Object.Destroy(o);
		}

		segments.Clear();
	}

	void AddSprite(Vector3 pos, Quaternion rot)
	{
		var o = Object.Instantiate(obj) as GameObject;
		// Positions are local to parent, so a parent must be given.
		o.transform.parent = parent.transform;
		o.transform.localPosition = pos;
		if(_rotate) o.transform.localRotation = rot;
		segments.Add(o);
	}
	
	public void AddSegmet(Vector2 p1, Vector2 p2)
	{
		AddSprite(
            new Vector3((p1.x + p2.x) / 2, (p1.y + p2.y) / 2),
            Quaternion.AngleAxis( Mathf.Rad2Deg * Mathf.Atan2(p2.y - p1.y, p2.x - p1.x), Vector3.forward )
		);
	}
	
	public void InitSegments(List<Vector2> points)
	{
		for(int i = 0; i < points.Count-1; ++i)
		{
			AddContinuousSegmet(points[i], points[i+1]);
		}
	}
	
	public void AddContinuousSegmet(Vector2 p1, Vector2 p2)
	{
		var rot = Quaternion.AngleAxis( Mathf.Rad2Deg * Mathf.Atan2(p2.y - p1.y, p2.x - p1.x), Vector3.forward );
		var dist = Vector2.Distance(p1, p2);
		// With dist 3.5 and spacing 1 this gives 3 sprites 1.167 apart, centred 0.583, 1.75 and
		// 2.917 from p1; a dist under spacing gives none.
		var num = Mathf.FloorToInt(dist / spacing);
		var normal = (p2 - p1).normalized * dist / num;
		for(int i = 0; i < num; ++i)
		{
			AddSprite(normal * i + normal / 2 + p1, rot);
		}
	}

	public void EatObstacles(Vector2 center, float radius)
	{
		// Compares local positions with center, so center is in the parent's space.
		segments.RemoveAll(o =>
		{
			if (
				Vector3.Distance
					(o.transform.localPosition, center) <= radius)
			{
				Object.Destroy(o);
				return true;
			}
			return false;
		});
	}

	public void DestroyObstaclesOutside(List<Vector2> polygon)
	{
		var destroySegments = new List<GameObject>();
		// These are taken out of the list at once, so later calls skip them, but they stay visible
		// for the fade.
		segments.RemoveAll(o =>
			{if (!Geometry.ContainsPoint(polygon, o.transform.localPosition))
			{
				destroySegments.Add(o);
				return true;
			}
			return false;
		});

		if (destroySegments.Count > 0)
		{
			var alpha = 1.0f;
			// Tweens alpha from 1 to 0 over 0.1 seconds, tinting the sprites white, then destroys
			// them.
			Go.to(
				TF.a<float>(() => alpha,
					v =>
					{
						alpha = v;
						var color = new Color(1, 1, 1, v);
						foreach (var segment in destroySegments)
						{
							segment.renderer.material.color = color;
						}
					})
				, 0.1f,
				new GoTweenConfig().floatProp("value", 0f)
					.onComplete(_ =>
						{
							foreach (var segment in destroySegments)
							{
								Object.Destroy(segment);
							}
						}
				));
		}
	}
}
