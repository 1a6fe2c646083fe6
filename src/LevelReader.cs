/*
 * Parses the "levels" SVG text resource into named levels and builds one of them into a Game. The
 * constructor loads the resource once and tags every path with a Color attribute taken from its
 * stroke style, so that LoadLevel can select paths by colour with XPath. LoadLevel sizes
 * everything from the main path's bounding box: it builds the mesh, obstacles and mice with the
 * same offset and scale, then sets the start area.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Xml;
using System.Linq;

public class LevelReader
{
	/// <summary>
	/// Keyed by each top-level group's inkscape:label. A duplicate label makes Dictionary.Add throw
	/// while the constructor runs.
	/// </summary>
	public Dictionary<string, XmlNode> levels = new Dictionary<string, XmlNode>();

	public LevelReader() {
		TextAsset txt = Resources.Load<TextAsset>("levels");

		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		// The SVG default namespace is rewritten as a prefixed declaration so that unprefixed
		// XPath names such as //path and /svg/g match the elements.
		string xmldata = txt.text.Replace("xmlns=\"http://www.w3.org/2000/svg\"", "xmlns:default=\"http://www.w3.org/2000/svg\"");
		doc.LoadXml(xmldata);
		foreach (XmlNode path in doc.SelectNodes("//path")) {
			// Paths without a stroke entry in their style get an empty Color.
			XmlAttribute color = doc.CreateAttribute("Color");
			color.Value = SvgStyleStroke(path);
			path.Attributes.Append(color);
		}
		foreach(XmlNode level in doc.SelectNodes("/svg/g")) {
			levels.Add(level.Attributes["inkscape:label"].Value, level);
		}
	}

	public void LoadLevel(string name, Game main, float w, float h) {
		if (!levels.ContainsKey(name)) {
			Debug.Log("Level not found: " + name);
			// An unknown level name falls back to "1-1", which must exist or the lookup below
			// throws.
			name = "1-1";
		}
		XmlNode level = levels[name];

		//main path
		XmlNode mainpath = level.SelectSingleNode("./path[@Color='#000000']");
		List<Vector2> path = PathToVectors(mainpath);
		// Each bounding box is folded from the first point, so the main path must contain at least
		// one point.
		Vector2 min = path.Aggregate(path[0], (cur, next) => { return new Vector2(Mathf.Min(cur.x, next.x), Mathf.Min(cur.y, next.y)); });
		Vector2 max = path.Aggregate(path[0], (cur, next) => { return new Vector2(Mathf.Max(cur.x, next.x), Mathf.Max(cur.y, next.y)); });
		float pw = max.x - min.x;
		float ph = max.y - min.y;
		// Uniform scale that fits the drawing inside w by h. Example: pw 200, ph 100, w 400, h 400
		// give min(2, 4) = 2.
		float scale = CalculateScale(pw, ph, w, h);
		// Moves the box's minimum corner to the origin before scaling. Obstacles and mice reuse
		// the same min and scale so they stay aligned with the mesh.
		path = path.Select(v => (v - min) * scale).ToList();
		path = Geometry.RemoveDuplicatesInPoly(path);

		main.CreateMesh(path);

		//Obstacles
		foreach(XmlNode obstaclenode in level.SelectNodes("./path[@Color='#800000']")) {
			main.AddObstacle(
				PathToVectors(obstaclenode)
				.Select(v => (v - min) * scale).ToList()
			);
		}

		// Mice are numbered from 1 in document order.
		int i = 1;
		//Mouses
		foreach(XmlNode mousenode in level.SelectNodes("image")) {
			// The sprite name is the file name without folders or extension, so "img/mouse.png"
			// gives "mouse".
			string sprite = mousenode.Attributes["xlink:href"].Value
			.Split('/').Last().Split('\\').Last()
			.Split('.').First();
			// Uses the image's centre, and y is negated to match the flip applied in
			// PathToVectors.
			float x = float.Parse(mousenode.Attributes["x"].Value) + float.Parse(mousenode.Attributes["width"].Value) / 2.0f;
			float y = float.Parse(mousenode.Attributes["y"].Value) + float.Parse(mousenode.Attributes["height"].Value) / 2.0f;
			Vector2 pos = (new Vector2(x, -y) - min) * scale; 
			main.AddMouse(pos, sprite, i++);
		}

		// The area is taken from the scaled, de-duplicated outline.
		main.startArea = Geometry.Area(path);
	}

	/// <summary>
	/// Splits the d attribute on spaces. Single-character tokens switch between relative
	/// (lowercase) and absolute mode, and other tokens are x,y pairs. In relative mode points
	/// accumulate, so "m 10,20 5,5" gives (10,-20) and (15,-25) after y is negated.
	/// </summary>
	private static List<Vector2> PathToVectors(XmlNode path) {
		string[] pts = path.Attributes["d"].Value.Split(' ');
		Vector2 cur = new Vector2(0, 0);
		bool rel = true;
		List<Vector2> vecs = new List<Vector2>();
		foreach (string p in pts) {
			if (p.Length == 1) {
				rel = p.ToLower().Equals(p);
			}
			else {
				List<float> tmp = p.Split(',').Select(f => float.Parse(f)).ToList();
				Vector2 v = new Vector2(tmp[0], tmp[1]);
				if (rel) {
					v = (v + cur);
					cur = v;
				}
				vecs.Add(new Vector2(v.x, -v.y));
			}
		}

		// Reversing when the signed area is negative gives every returned polygon the same
		// winding.
		if (Geometry.Area(vecs) < 0) {
			vecs.Reverse();
		}
		return vecs;
	}

	private static string SvgStyleStroke(XmlNode path) {
		string s = path.Attributes["style"].Value;
		// Style is a list of key:value pairs separated by ';', so "fill:none;stroke:#000000"
		// yields "#000000".
		string[] defs = s.Split(';').Select(v => v.Split(':')).FirstOrDefault(v => v[0] == "stroke");
		if (defs != null) {
			return defs[1];
		}
		else return string.Empty;
	}

	/// <summary>
	/// Taking the smaller ratio keeps both dimensions within the requested size.
	/// </summary>
	private static float CalculateScale(float w, float h, float needw, float needh) {
		float wscale = needw / w;
		float hscale = needh / h;
		return Mathf.Min(wscale, hscale);
	}
}
