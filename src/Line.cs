/*
 * Builds a flat ribbon mesh along a 2D path, one quad per segment. Start creates the mesh, its
 * renderer and filter, and loads the material, so SetPath and Clear need Start to have run first.
 */
using UnityEngine;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////
//			DO NOT FORGET TO APPLY mesh TO MeshFilter!!!			//
/////////////////////////////////////////////////////////////////////

public class Line : MonoBehaviour
{
	private Mesh mesh;
	public float width = 0.1f;
	
	void Start()
	{
		mesh = new Mesh();
		gameObject.AddComponent(typeof(MeshRenderer));
		var filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
		filter.mesh = mesh;
		renderer.material = Resources.Load<Material>("line");
	}
	
	void Clear()
	{
		mesh.Clear();
	}
	
	void SetPath(List<Vector2> path)
	{
		// Segment count: three points give 2 segments, 8 vertices and 12 indices.
		int count = path.Count - 1;
		
		if(count < 1)
		{
			Clear();
			return;
		}
		
		var vertices = new Vector3[count * 4];
			
		for(var i = 0; i < count; ++i)
		{
			Vector2 direction = path[i + 1] - path[i];
			// Perpendicular to the segment and scaled to width, so the ribbon is twice width
			// across.
			Vector2 normal    = new Vector2(-direction.y, direction.x).normalized * width;
		
			vertices[i * 4]     = path[i] + normal;
			vertices[i * 4 + 1] = path[i] - normal;
			vertices[i * 4 + 2] = path[i + 1] - normal; 
			vertices[i * 4 + 3] = path[i + 1] + normal;
		}
		
		var indices = new int[count * 2 * 3];
		
		for(var i = 0; i < count; ++i)
		{			
			// Each quad gets triangles (0,1,2) and (0,2,3); quads share no vertices, so the joints
			// stay open.
			indices[i * 6] = i * 4;
			indices[i * 6 + 1] = i * 4 + 1;
			indices[i * 6 + 2] = i * 4 + 2;
			indices[i * 6 + 3] = i * 4;
			indices[i * 6 + 4] = i * 4 + 2;
			indices[i * 6 + 5] = i * 4 + 3;
		}
		
		// Clearing first keeps the old triangles from indexing past a shorter new vertex array.
		mesh.Clear();
		
		mesh.vertices  = vertices;
		mesh.triangles = indices;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	void Update()
	{
	}
}
