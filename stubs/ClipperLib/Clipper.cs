// Stand-in for the Clipper library (ClipperLib) of the original build: the members the game calls,
// handing the clipping itself to the Clipper2 package.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib {
	using Path = List<IntPoint>;
	using Paths = List<List<IntPoint>>;

	public struct IntPoint {
		public long X, Y;
		public IntPoint(double x, double y) { X = (long)Math.Round(x); Y = (long)Math.Round(y); }
	}

	public enum PolyType { ptSubject, ptClip }

	public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

	public class PolyNode {
		internal List<PolyNode> m_Childs = new List<PolyNode>();
		internal Path m_polygon = new Path();
		internal bool m_IsOpen;
		public bool IsOpen => m_IsOpen;
		public Path Contour => m_polygon;
	}

	public class Clipper {
		readonly Paths64 openSubjects = new Paths64(), subjects = new Paths64(), clips = new Paths64();

		static Path64 ToPath64(Path path) => new Path64(path.Select(p => new Point64(p.X, p.Y)));
		static Path FromPath64(Path64 path) => path.Select(p => new IntPoint(p.X, p.Y)).ToList();

		/// <summary>
		/// Always true; ClipperLib returns false for a degenerate path and throws for an open clip
		/// path.
		/// </summary>
		public bool AddPath(Path path, PolyType type, bool closed) {
			if (type == PolyType.ptClip) clips.Add(ToPath64(path));
			else (closed ? subjects : openSubjects).Add(ToPath64(path));
			return true;
		}

		public bool Execute(ClipType clipType, PolyTree tree) {
			var clipper = new Clipper64();
			clipper.AddSubject(subjects);
			clipper.AddOpenSubject(openSubjects);
			clipper.AddClip(clips);
			var closed = new Paths64();
			var open = new Paths64();
			var type = clipType switch {
				ClipType.ctIntersection => Clipper2Lib.ClipType.Intersection,
				ClipType.ctUnion => Clipper2Lib.ClipType.Union,
				ClipType.ctXor => Clipper2Lib.ClipType.Xor,
				_ => Clipper2Lib.ClipType.Difference
			};
			// Fills with NonZero, where ClipperLib's PolyTree Execute defaults to EvenOdd, and the
			// tree stays flat, without ClipperLib's nesting of holes inside outers.
			if (!clipper.Execute(type, FillRule.NonZero, closed, open)) return false;
			tree.Clear();
			foreach (var (path, isOpen) in closed.Select(p => (p, false)).Concat(open.Select(p => (p, true)))) {
				var node = new PolyNode { m_polygon = FromPath64(path), m_IsOpen = isOpen };
				tree.m_Childs.Add(node);
				tree.m_AllPolys.Add(node);
			}
			return true;
		}

		public static Paths OpenPathsFromPolyTree(PolyTree tree) =>
			tree.m_Childs.Where(n => n.IsOpen).Select(n => n.Contour).ToList();
	}
}
