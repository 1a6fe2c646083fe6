/*
 * Converts Unity float vectors to integer points and back by multiplying or dividing each
 * coordinate by one shared scale factor. It also declares a double-precision point and a tree root
 * that keeps its own flat list of nodes beside its direct children.
 */
namespace ClipperLib {
	using System.Collections.Generic;
	using UnityEngine;

	using ClipperLib;
	using Path = System.Collections.Generic.List<ClipperLib.IntPoint>;
	using Paths = System.Collections.Generic.List<System.Collections.Generic.List<ClipperLib.IntPoint>>;
	
	static class ClipperConverter{
		/// <summary>
		/// Shared by both conversions, so changing it between a VectorListToPath call and the
		/// matching PathToVectorList call breaks the round trip. Example: 1.5 becomes 15000 and
		/// 15000 becomes 1.5 again.
		/// </summary>
		public static double Scale = 10000;
	
		public static List<IntPoint> VectorListToPath(this List<Vector2> vec){
			List<IntPoint> path = new List<IntPoint>();
			foreach(Vector2 p in vec){
				// Each coordinate is scaled in double precision before it is passed to the
				// IntPoint constructor, so detail finer than one part in Scale is lost.
				path.Add( new IntPoint( p.x*Scale , p.y*Scale) );
			}
			return path;
		}
		public static List<Vector2> PathToVectorList(this List<IntPoint> path){
			List<Vector2> vec = new List<Vector2>();
			foreach(IntPoint p in path){
				// Scale is a double, so the division happens in double even for integer
				// coordinates. The result is then narrowed to float for Vector2.
				vec.Add( new Vector2((float)(p.X/Scale),(float)(p.Y/Scale)) );
			}
			return vec;
		}
		
	}

	//------------------------------------------------------------------------------
	// PolyTree & PolyNode classes
	//------------------------------------------------------------------------------
	public struct DoublePoint
	{
	  public double X;
	  public double Y;

	  
	  public DoublePoint(double x = 0, double y = 0) { X = x; Y = y; }
	  public DoublePoint(DoublePoint dp) { X = dp.X; Y = dp.Y; }
	  public DoublePoint(IntPoint ip) { X = ip.X; Y = ip.Y; }
	};

	//------------------------------------------------------------------------------
	
	public class  PolyTree: PolyNode
	{
	  internal List<PolyNode> m_AllPolys = new List<PolyNode>();
	  
	  public PolyTree(){}
	  ~PolyTree() { Clear(); }
	  
	  /// <summary>
	  /// Nulls every tracked node before emptying the list, then empties the child list as well, so
	  /// Total and GetFirst both reflect an empty tree afterwards.
	  /// </summary>
	  public void Clear()
	  {
	    for (var i = 0; i < m_AllPolys.Count; i++)
		m_AllPolys[i] = null;
	    m_AllPolys.Clear();
	    m_Childs.Clear();
	  }

	  public PolyNode GetFirst()
	  {
	    // Returns null rather than throwing when the tree has no children.
	    if (m_Childs.Count > 0) 
	      return m_Childs[0]; else 
	      return null;
	  }

	  public int Total
	  {
	    // Counts every node in m_AllPolys, which can be more than the number of direct children.
	    get { return m_AllPolys.Count; }
	  }
	}
}
