/*
 * Runs one level of a polygon-cutting game. The cheese outline is held as a vertex array that
 * drives a mesh, an outline mesh and an edge collider, and the mice, obstacles and baits are all
 * children of the same polygon object. Each frame, Update turns the pointer into a local point and
 * steps a small state machine: a press starts a cut path built from 0.3-unit segments, and a
 * release calls FinishCutting, which extends the path and hands it to CutPolygon. CutPolygon
 * splits the outline along the pairs of boundary crossings recorded in ind, keeps the piece
 * holding every character that is not charType 4, flies the other pieces away and rebuilds the
 * outline through CreateMesh. The constructor loads resources before calling Init, and Clear tears
 * down what Init built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using UnityEngine;
using Random = System.Random;

public class Game {
	/// <summary>
	/// Tolerance for treating two points as the same. It is used to skip crossings at an edge's end
	/// vertex and to drop repeated points from split pieces.
	/// </summary>
	const float eps = 1e-5f;

	/// <summary>
	/// Size of the level area: passed to LoadLevel, used as the depth argument for cheese meshes,
	/// and used as the box in which baits are placed.
	/// </summary>
	float width = 5.7f;
	float height = 7.6f;

	readonly int _world;
	readonly int _level;

	/// <summary>
	/// Loads the shared materials, tints them for the world, then calls Init; levelName, such as
	/// "2-3", is the key handed to LoadLevel.
	/// </summary>
	public Game(Views.GameScreen screen, int world, int level) {
		levelName = world + "-" + level;
		this.screen = screen;
		this._world = world;
		this._level = level;

		physicsMaterial = Resources.Load<PhysicsMaterial2D>("bounce");

		levels = ModelLocator.GetModelInstance<LevelReader>();

		plane = new Plane(Vector3.back, 0f);

		mesh = new Mesh();
		mat = Resources.Load<Material>("Materials/Cheese");
		mat.SetTexture(Shader.PropertyToID("_MainTex"), Resources.Load<Texture>("Textures/cheese_" + Stats.CheeseColor(world) + "_diffuse"));
		matShadow = Resources.Load<Material>("Materials/Shadow");
		matShadow.color = Stats.OutlineColor(world);

		Init();
	}

	/// <summary>
	/// Static, so every Game shares it, and each constructor assigns it again.
	/// </summary>
	public static PhysicsMaterial2D physicsMaterial;

	LevelReader levels;

	/// <summary>
	/// Counts "cat" entries added by AddMouse. CutPolygon decrements it when a charType 4 character
	/// escapes, and cat_bait is refused while it is zero.
	/// </summary>
	public int catsLeft;
	/// <summary>
	/// Area that progress values are measured against; curArea, by contrast, is reset by CreateMesh
	/// after every cut.
	/// </summary>
	public float startArea;
	public float curArea;

	Views.GameScreen screen;
	string levelName;
	List<Mouse> mouses = new List<Mouse>();
	List<Obstacle> obstacles = new List<Obstacle>();
	List<Line2D> obstacleSprites = new List<Line2D>();

	Plane plane;

	public int cuts;

	public void Init() {
		// The seed depends only on world and level (world 2 level 3 gives 225), so each
		// character's own Random seed comes out the same on every replay of a level.
		random = new Random(_world * 111 + _level);
		disableCutting = false;
		cuts = 0;
		catsLeft = 0;
		mouseSoundTime = new TimeInterval(-1000, 4f, 7f);

		mouseToy = null;
		catToy = null;

		polygon = new GameObject();
		polygon.AddComponent<MeshRenderer>();
		var mf = polygon.AddComponent<MeshFilter>();
		mf.mesh = mesh;

		shadow = new GameObject();
		shadow.transform.parent = polygon.transform;
		shadow.AddComponent<MeshRenderer>();
		shadow.AddComponent<MeshFilter>();

		line2d = new Line2D("line", polygon, 1, true);
		edgeCollider = polygon.AddComponent<EdgeCollider2D>();
		edgeCollider.sharedMaterial = physicsMaterial;

		polygon.renderer.material = mat;
		shadow.renderer.material = matShadow;
		// The positioning below reads minX..maxY, which only CreateMesh assigns.
		levels.LoadLevel(levelName, this, width, height);

		particle = new GameObject();
		particle.transform.parent = polygon.transform;

		particleEmmiter = ResourceLoader.Instantiate("Particles/SparkleParticlesSecondary", particle, false).GetComponent<ParticleEmitter>();
		particleSystem = ResourceLoader.Instantiate("Particles/cheese sparks", particle, false).GetComponent<ParticleSystem>();

		// Both cutting effects start off; Update switches them on when a cut begins.
		SetCuttingParticleActive(false);

		// Offsets the polygon by half its bounding-box width and height, plus 0.2 upward.
		polygon.transform.position = new Vector3(-(maxX - minX) / 2, -(maxY - minY) / 2 + 0.2f);
		shadow.transform.localPosition = Vector3.zero;

		if (_world == 1 && _level == 1) {
			InfoText("Cut the Cheese!");
		}

		if (_world == 1 && _level == 2) {
			InfoText("Cut the Cheese!!!");
		}
	}

	/// <summary>
	/// Shows overlay text and arms _removeFinger so the next RemoveFinger call hides it; a later
	/// InfoText or AddFinger replaces the pending action.
	/// </summary>
	private void InfoText(string text) {
		Main.overlayText.gameObject.SetActive(true);
		Main.overlayText.Text = text;
		_removeFinger = () => {
			Main.overlayText.gameObject.SetActive(false);
		};
	}

	/// <summary>
	/// Polls state every frame. If the cut is still active after 7 seconds, the line dims to half
	/// alpha, and at 8.5 seconds the cut is dropped through StopCutting without cutting. If state
	/// returns to 0 earlier, both waits end at once.
	/// </summary>
	IEnumerator LineFade() {
		var startTime = Time.time;
		while (state != 0 && Time.time - startTime < 7.0) {
			yield return null;
		}

		line2d.SetAlpha(0.5f);

		while (state != 0 && Time.time - startTime < 8.5) {
			yield return null;
		}

		StopCutting();
	}

	/// <summary>
	/// Enabling affects only the emitter; Update turns the spark system's emission on each frame,
	/// depending on whether the pointer is over the cheese.
	/// </summary>
	private void SetCuttingParticleActive(bool enabled) {
		particleEmmiter.emit = enabled;
		if (!enabled) {
			particleSystem.enableEmission = enabled;
		}
	}

	/// <summary>
	/// Undoes Init: destroys the characters, the obstacles and the polygon with its children. It
	/// then stops every coroutine on Main.root, which ends LineFade, slow-time and bait coroutines;
	/// CheeseTween runs on screen.root and is not stopped here.
	/// </summary>
	public void Clear() {
		StopCutting();
		foreach (var mouse in mouses) {
			UnityEngine.Object.Destroy(mouse.gameObject);
		}

		foreach (var item in obstacles) {
			item.Destroy();
		}

		foreach (var item in obstacleSprites) {
			item.Clear();
		}

		line2d.Clear();

		obstacles.Clear();
		obstacleSprites.Clear();
		mouses.Clear();
		UnityEngine.Object.Destroy(polygon);
		UnityEngine.Object.Destroy(shadow);

		screen.Reset();
		Main.root.StopAllCoroutines();
	}

	public void AddMouse(Vector2 pos, string type, int mouseNumber) {
		// The loop body runs exactly once per call.
		for (var i = 0; i < 1; i++) {
			if (type == "cat") {
				catsLeft++;
			}

			var m = ResourceLoader.Instantiate(type, polygon, false);
			m.transform.localPosition = pos;
			var mou = m.GetComponent<Mouse>();
			mou.eatObstacles = this.EatObstacles;
			// Each character gets its own Random seeded from the level's generator, so the order
			// of AddMouse calls determines each seed.
			mou.random = new Random(random.Next());
			mou.game = this;

			mouses.Add(mou);

			if (_world == 4 && _level == 1 && type == "jumper") {
				AddFinger(mou, "Tap to jump");
			}

			if (_world == 6 && _level == 1 && type == "mouse3") {
				AddFinger(mou, "Tap to eat");
			}

			// On level 1-1 a fixed cut animation plays at a hard-coded world position instead of
			// following a character.
			if (_world == 1 && _level == 1) {
				var finger = ResourceLoader.Instantiate("finger", polygon, false);
				var anim = finger.GetComponentInChildren<Animator>();
				anim.Play("Cut");
				var rot = Geometry.AngleToQuaternion(5.72468f);
				finger.transform.position = new Vector3(2.15f, 1.83f);
				finger.transform.localRotation = rot;
			}

			// On 1-7 the first character gets a hole-marked pointer, and cutting stays disabled
			// until RemoveFinger runs.
			if (_world == 1 && _level == 7 && mouseNumber == 1) {
				AddFinger(mou, "Tap mouse to rotate", true);
				disableCutting = true;
			}
		}
	}

	/// <summary>
	/// Spawns a pointing finger that follows the character and shows the overlay text. The
	/// character's onClick triggers RemoveFinger, whose stored action destroys the finger and the
	/// optional hole, hides the text and re-enables cutting.
	/// </summary>
	void AddFinger(Mouse mouse, string text, bool makeHole = false) {
		var finger = ResourceLoader.Instantiate("finger", polygon, false);
		var anim = finger.GetComponentInChildren<Animator>();
		anim.Play("Point");
		var targeter = finger.AddComponent<FollowTarget>();
		targeter.target = mouse.gameObject;

		mouse.onClick += RemoveFinger;
		GameObject hole = null;
		if (makeHole) {
			hole = ResourceLoader.Instantiate("hole", polygon, false);
			var w = hole.AddComponent<FollowOnOtherCamera>();
			w.target = finger;
		}

		_removeFinger = () => {
			UnityEngine.Object.Destroy(finger);
			UnityEngine.Object.Destroy(hole);
			Main.overlayText.gameObject.SetActive(false);

			disableCutting = false;
		};

		Main.overlayText.gameObject.SetActive(true);
		Main.overlayText.Text = text;
	}

	/// <summary>
	/// Pending cleanup for the current hint; only one is kept, so a newer hint overwrites an older
	/// one's action.
	/// </summary>
	System.Action _removeFinger;

	/// <summary>
	/// Runs the pending action at most once and then clears it, so later clicks do nothing.
	/// </summary>
	public void RemoveFinger() {
		if (_removeFinger != null) {
			_removeFinger();
			_removeFinger = null;
		}
	}

	/// <summary>
	/// Each obstacle is kept twice, as a Line2D for drawing and an Obstacle for collision, in
	/// separate lists that are updated separately.
	/// </summary>
	public void AddObstacle(List<Vector2> points) {
		var line = new Line2D("obstacle", polygon, 0.2f);
		line.InitSegments(points);
		obstacleSprites.Add(line);
		obstacles.Add(new Obstacle(points, polygon));
	}

	/// <summary>
	/// Removes a circular bite from every obstacle. The obstacle is an open polyline subject and
	/// the circle a closed clip, and the Clipper difference returns the open pieces outside the
	/// circle, each rebuilt as a new Obstacle. A polyline crossing the circle once yields two
	/// pieces; one lying fully inside yields none.
	/// </summary>
	void EatObstacles(Vector2 center, float radius) {
		foreach (var obstacleSprite in obstacleSprites) {
			obstacleSprite.EatObstacles(center, radius);
		}

		var list = new List<Obstacle>();
		foreach (var obstacle in obstacles) {
			var path = obstacle.points.VectorListToPath();
			var cpr = new Clipper();
			cpr.AddPath(path, PolyType.ptSubject, false);

			var clip = Geometry.GenerateCircle(center, radius).VectorListToPath();
			cpr.AddPath(clip, PolyType.ptClip, true);

			var solution = new PolyTree();
			cpr.Execute(ClipType.ctDifference, solution);
			var solutions = Clipper.OpenPathsFromPolyTree(solution);
			foreach (var s in solutions) {
				var sl = s.PathToVectorList();
				list.Add(new Obstacle(sl, polygon));
			}
		}

		// Old obstacles are destroyed only after all replacements exist; then the list is swapped.
		foreach (var obstacle in obstacles) {
			obstacle.Destroy();
		}

		obstacles = list;
	}

	/// <summary>
	/// Rebuilds the outline from a vertex list: updates points, curArea and the bounding box,
	/// regenerates the cheese and outline meshes, then sets the collider chain.
	/// </summary>
	public void CreateMesh(List<Vector2> input) {
		input = Geometry.RemoveDuplicatesInPoly(input);
		points = input.ToArray();
		curArea = Geometry.Area(input);

		// The folds start from the first vertex, so input must be non-empty.
		minX = input.Aggregate(input[0].x, (m, v) => Mathf.Min(m, v.x));
		maxX = input.Aggregate(input[0].x, (m, v) => Mathf.Max(m, v.x));
		minY = input.Aggregate(input[0].y, (m, v) => Mathf.Min(m, v.y));
		maxY = input.Aggregate(input[0].y, (m, v) => Mathf.Max(m, v.y));

		polygon.GetComponent<MeshFilter>().mesh = MeshGenerator.Cheese(input, false, 1f, height);
		shadow.GetComponent<MeshFilter>().mesh = MeshGenerator.Outline(input, false, 1f, 0.05f, -0.01f);

		// Appending the first vertex closes the collider's chain. This happens after the meshes
		// are built, so they receive the ring without the repeated point.
		input.Add(input[0]);
		edgeCollider.points = input.ToArray();
	}

	/// <summary>
	/// Places an X marker at a local position to show where a cut was refused.
	/// </summary>
	void CancelCut(Vector2 pos) {
		var go = ResourceLoader.Instantiate("X");
		go.transform.parent = polygon.transform;
		go.transform.localPosition = pos;
	}

#region fields
	public Vector2 mousePos;

	private float minX;
	private float maxX;
	private float minY;
	private float maxY;

	/// <summary>
	/// Cut state: 0 is idle, 2 is drawing a cut, and -1 means the press is used up (a character was
	/// tapped or the cut was refused) until the button is released.
	/// </summary>
	private int state;

	private Mesh mesh;
	private Vector2[] points;
	private Material mat;
	private Material matShadow;

	public GameObject polygon;
	private GameObject shadow;

	private GameObject cutLine;
	/// <summary>
	/// Cut path in polygon-local coordinates, holding its own points plus every point where it
	/// crosses the outline.
	/// </summary>
	private List<Vector2> path = new List<Vector2>();
	private Vector2 prevIntersection;
	/// <summary>
	/// Indices into path of the outline crossings, in order along the cut; CutPolygon takes them in
	/// entry/exit pairs.
	/// </summary>
	List<int> ind = new List<int>();
	private Line2D line2d;
	private EdgeCollider2D edgeCollider;
	private GameObject particle;
	private ParticleEmitter particleEmmiter;
	private ParticleSystem particleSystem;
	/// <summary>
	/// Time until which change_size is active; that power is refused until Time.time passes it.
	/// </summary>
	private float smallTime;
	private bool isSlow;
	private Vector3 bottom;
	private Vector3 top;

	public GameObject mouseToy;
	public GameObject catToy;
	TimeInterval mouseSoundTime;
	private Random random;
	private bool disableCutting;
#endregion

	public void Update() {
		// A time scale of 0 pauses input handling and sounds.
		if (Time.timeScale == 0) {
			return;
		}

		if (mouseSoundTime.ExecuteIfPassed()) {
			Sounds.PlaySound("mouse sounds/mouse sniff2");
		}

		var cam = Camera.main;
		if (cam == null) {
			return;
		}

		var ray = cam.ScreenPointToRay(Input.mousePosition);

		Vector3 vect;
		float enter;
		// Projects the pointer onto the z = 0 plane; if the ray misses, the frame is skipped.
		if (plane.Raycast(ray, out enter)) {
			vect = ray.GetPoint(enter);
			Debug.DrawRay(ray.origin, ray.direction * enter, Color.green);
		} else {
			return;
		}

		mousePos = vect;
		// The local position subtracts only the polygon's world position and ignores rotation and
		// scale.
		var vv = vect - polygon.transform.position;
		var localPos = new Vector2(vv.x, vv.y);
		var contains = this.ContainsPoint(localPos);

		if (Input.GetMouseButton(0)) {
			if (state == 0) {
				if (contains) {
					foreach (var mouse in mouses) {
						// Tapping any character consumes the press: state becomes -1, so no cut
						// starts until release.
						if (mouse.IntersectsWithPoint(vect, 3f)) {
							mouse.Clicked();
							state = -1;
						}
					}
				}

				// A cut starts wherever the press lands, inside or outside the cheese;
				// disableCutting blocks it while a hint waits for a tap.
				if (state == 0 && !disableCutting) {
					path.Add(localPos);
					state = 2;
					particle.transform.localPosition = localPos;
					SetCuttingParticleActive(true);
					Main.root.StartCoroutine(LineFade());
				}
			} else if (state == 2) {
				particleSystem.enableEmission = contains;

				// Advances the path toward the pointer in fixed 0.3-unit steps. A pointer 1.0 away
				// from the last point gives three steps now, and the remaining 0.1 waits for later
				// frames.
				while (state == 2 && Vector2.Distance(localPos, path[path.Count - 1]) > 0.3) {
					var point = path[path.Count - 1];
					var delta = localPos - point;
					delta.Normalize();
					delta *= 0.3f;

					var nextPoint = point + delta;

					// On the first step the start is pushed back against the direction of motion,
					// trying 2 steps and then 1, to the first start whose segment hits nothing.
					// Touching at (1,1) and moving toward +x gives delta (0.3,0); if (0.4,1) is
					// clear, the path becomes (0.4,1),(0.7,1),(1,1) before the normal step to
					// (1.3,1).
					if (path.Count == 1) {
						for (var i = 2; i >= 1; i--) {
							var tt = point - delta * i;
							if (CheckForIntersections(tt, point, false) == null) {
								path.Remove(point);
								path.Add(tt);

								for (var j = 1; j <= i; j++) {
									AddCutlineSegment(tt + delta * (j - 1), tt + delta * j);
								}

								break;
							}
						}
					}

					particle.transform.localPosition = nextPoint;

					// Passing true makes an obstacle hit run FinishCutting on the path built so
					// far before the cut is ended below; a hit on the path itself just ends the
					// cut.
					var intersection = CheckForIntersections(point, nextPoint, true);
					if (intersection != null) {
						state = -1;
					}

					if (state == 2) {
						AddCutlineSegment(point, nextPoint);
					}

					// Any stop marks the press as used, and the X goes at the crossing or obstacle
					// point.
					if (state != 2) {
						StopCutting();
						state = -1;
						if (intersection != null) {
							CancelCut((Vector2) intersection);
						}
					}
				}
			}
		} else {
			// Releasing ends the cut; FinishCutting cuts only when state is 2 and otherwise just
			// resets to idle.
			FinishCutting();
		}

		for (var i = 0; i < path.Count - 1; i++) {
			Debug.DrawLine(path[i], path[i + 1]);
		}
	}

	/// <summary>
	/// Draws a segment and appends its end to path. Before that, it inserts each point where the
	/// segment crosses an outline edge and records that point's index in ind. Crossings within eps
	/// of an edge's end vertex are skipped, so a cut through a vertex is counted once, on the
	/// following edge.
	/// </summary>
	private void AddCutlineSegment(Vector2 start, Vector2 end) {
		line2d.AddSegmet(start, end);
		var length = points.Length;

		var intersections = new List<Vector2>();
		for (var i = 0; i < length; i++) {
			var intersectionPoint1 = Geometry.Intersection(start, end, points[i], points[(i + 1) % length]);
			if (intersectionPoint1 != null && Vector2.Distance(intersectionPoint1.Value, points[(i + 1) % length]) > eps) {
				intersections.Add(intersectionPoint1.Value);
			}
		}

		// Every caller passes the current last path point as start, so both distances are measured
		// from the same point and crossings are stored in order along the segment.
		intersections.Sort((a, b) => Vector2.Distance(a, start).CompareTo(Vector2.Distance(b, path[path.Count - 1])));
		foreach (var intersection in intersections) {
			ind.Add(path.Count);
			path.Add(intersection);
		}

		path.Add(end);
	}

	/// <summary>
	/// Returns the first crossing of start-end with earlier path segments or with an obstacle, or
	/// null. The last path segment is left out because it shares an endpoint with start.
	/// </summary>
	private Vector2? CheckForIntersections(Vector2 start, Vector2 end, bool finishCuttingOnObstacle) {
		for (var i = 0; i < path.Count - 2; i++) {
			var intersection = Geometry.Intersection(path[i], path[i + 1], start, end);
			if (intersection != null) {
				return intersection;
			}
		}

		foreach (var obstacle in obstacles) {
			var intersectionPt = obstacle.IntersectsSegmentResult(start, end);
			if (intersectionPt != null) {
				if (finishCuttingOnObstacle) {
					FinishCutting();
				}

				return intersectionPt;
			}
		}

		return null;
	}

	void FinishCutting() {
		if (state == 2) {
			if (path.Count >= 3) {
				// Extends the cut up to twice by the last segment's own vector, stopping at the
				// first extension that would hit the path or an obstacle, so the line runs past
				// the release point.
				for (var i = 1; i <= 2; i++) {
					var last = path[path.Count - 1];
					var prelast = path[path.Count - 2];
					var delta = last - prelast;
					if (CheckForIntersections(last, last + delta, false) == null) {
						AddCutlineSegment(last, last + delta);
					} else {
						break;
					}
				}
			}

			if (ind.Count > 1) {
				// A path that starts inside the cheese makes its first crossing an exit; dropping
				// it leaves ind in entry/exit pairs.
				if (ContainsPoint(path[0])) {
					ind.Remove(ind[0]);
				}

				// On a refused cut, every character under the polygon is disabled, every
				// Rigidbody2D there is destroyed, and WrongMove is reported. Returning here skips
				// StopCutting, so path, line and state stay as they are.
				if (!CutPolygon(path)) {
					Sounds.PlaySound("mouse sounds/cartoon_mouse_laughter_version_2");
					foreach (var rb in polygon.GetComponentsInChildren<Rigidbody2D>()) {
						var mouse = rb.gameObject.GetComponent<Mouse>();
						if (mouse != null) {
							mouse.Disable();
						}

						UnityEngine.Object.Destroy(rb);
					}

					screen.WrongMove();
					return;
				}
			}
		}

		StopCutting();
	}

	void StopCutting() {
		state = 0;
		path.Clear();
		ind.Clear();
		line2d.Clear();
		SetCuttingParticleActive(false);
	}

	/// <summary>
	/// Labels the remaining area as a percentage with one decimal; 30 out of 40 shows 75.0.
	/// </summary>
	void OnGUI() {
		var i = curArea / startArea * 100;
		GUI.Label(new Rect(10, 10, 200, 200), i.ToString("0.0"));
	}

	/// <summary>
	/// Splits the outline along each entry/exit pair in ind and refuses the cut if a character sits
	/// on a cut segment or characters end up in different pieces. Otherwise it keeps the piece
	/// holding the most non-charType 4 characters, prunes what lies outside it and sends the other
	/// pieces away. It returns false only when refusing; fewer than two crossings count as success
	/// with no change.
	/// </summary>
	bool CutPolygon(List<Vector2> path) {
		foreach (var id in ind) {
			DebugX.DrawPoint(path[id], Color.green);
		}

		if (ind.Count < 2) {
			return true;
		}

		// cuts is counted before the checks below, so refused cuts are counted too.
		cuts++;

		List<List<Vector2>> newPolygons = new List<List<Vector2>>();
		newPolygons.Add(points.ToList());

		for (var i = 0; i < ind.Count - 1; i += 2) {
			// Finds the piece whose edge holds the entry point and inserts that point after the
			// edge's start vertex; pairs whose entry lies on no piece are skipped.
			List<Vector2> polygon = newPolygons[0];
			int index = -1;
			foreach (var p in newPolygons) {
				index = FindIntersectingIndex(p, path[ind[i]]);
				if (index != -1) {
					polygon = p;
					p.Insert(++index, path[ind[i]]);
					break;
				}
			}

			if (index == -1) {
				continue;
			}

			// The chosen piece is replaced by its two halves, and the exit point is inserted on
			// that same piece.
			newPolygons.Remove(polygon);
			int end = FindIntersectingIndex(polygon, path[ind[i + 1]]);
			polygon.Insert(++end, path[ind[i + 1]]);

			// If the exit went in at or before the entry's position, the entry has moved one place
			// to the right.
			if (index >= end) {
				index++;
			}

			// Both halves start with the cut points from entry to exit. Example: square A,B,C,D,
			// entered on AB at P and left on CD at Q, becomes A,P,B,C,Q,D with index 1 and end 4.
			// Walking forward from Q adds D,A, giving P..Q,D,A; walking back adds C,B, giving
			// P..Q,C,B.
			List<Vector2> newPolygon1 = new List<Vector2>();
			for (var j = ind[i]; j <= ind[i + 1]; j++) {
				AddToList(newPolygon1, path[j]);
			}

			var newPolygon2 = newPolygon1.ToList();

			var cnt = polygon.Count;
			var st = end;

			while (st % cnt != index) {
				st++;
				AddToList(newPolygon1, polygon[st % cnt]);
			}

			for (var j = end + cnt; j % cnt != index; j--) {
				AddToList(newPolygon2, polygon[j % cnt]);
			}

			// Halves are turned to positive signed area so every piece keeps one winding.
			if (Geometry.Area(newPolygon1) < 0) {
				newPolygon1.Reverse();
			}

			if (Geometry.Area(newPolygon2) < 0) {
				newPolygon2.Reverse();
			}

			newPolygons.Add(newPolygon1);
			newPolygons.Add(newPolygon2);
		}

		// Any character, charType 4 included, that is closer to a cut segment than its radius
		// refuses the cut and gets an X.
		for (var i = 0; i < ind.Count - 1; i += 2) {
			for (var j = ind[i]; j < ind[i + 1]; j++) {
				var p = path[j];
				var p2 = path[j + 1];
				foreach (var mouse in mouses) {
					var pos = mouse.transform.localPosition;
					var radius = mouse.radius;
					var distance = Geometry.PointSegmentDistance(p, p2, pos);
					if (distance < radius) {
						Debug.Log("Mouse on cut path");
						CancelCut(pos);

						return false;
					}
				}
			}
		}

		// Counts the characters other than charType 4 inside each piece; on a tie, the first piece
		// with the highest count wins.
		var mouseCounts = newPolygons.Select((p, index) => {
			DebugLine(p, new Color32(200, 0, 0, 255));

			int count = 0;
			foreach (var mouse in mouses) {
				if (mouse.charType != 4) {
					var pos = mouse.transform.localPosition;
					if (p.ContainsPoint(pos)) {
						count++;
					}
				}
			}

			return count;
		}).ToArray();

		var max = 0;
		for (var i = 1; i < newPolygons.Count; i++) {
			if (mouseCounts[i] > mouseCounts[max]) {
				max = i;
			}
		}

		var contains = newPolygons[max];
		var stay = mouseCounts[max];
		var totalMice = mouses.Count(mouse => mouse.charType != 4);
		// Every such character must be in the kept piece; those outside are marked and the cut is
		// refused.
		if (stay < totalMice) {
			Debug.Log("Mouses on different sizes");
			foreach (var mouse in mouses) {
				if (mouse.charType != 4) {
					var pos = mouse.transform.localPosition;
					if (!contains.ContainsPoint(pos)) {
						CancelCut(pos);
					}
				}
			}

			return false;
		}

		// remove obstacles which are not on board
		if (mouses.Count == 0) {
			contains = newPolygons[0];
		}

		// Obstacles are judged by their first point only.
		obstacles.RemoveAll(o => {
			if (!contains.ContainsPoint(o.points[0])) {
				o.Destroy();
				return true;
			}

			return false;
		});

		foreach (var o in obstacleSprites) {
			o.DestroyObstaclesOutside(contains);
		}

		float additionalDelay = 0;
		// charType 4 characters outside the kept piece leave through CatEscape and decrease
		// catsLeft. The sound plays only for the first one, and any escape raises the fly-away
		// delay to 0.2.
		mouses.RemoveAll(o => {
			if (o.charType == 4) {
				var pos = o.transform.localPosition;
				if (!contains.ContainsPoint(pos)) {
					catsLeft--;
					o.CatEscape();
					if (additionalDelay == 0) {
						Sounds.PlaySound("mouse sounds/cat2");
					}

					additionalDelay = 0.2f;
					return true;
				}
			}

			return false;
		});

		if (catToy) {
			var tPos = catToy.transform.localPosition;
			if (!contains.ContainsPoint(tPos)) {
				UnityEngine.Object.Destroy(catToy);
				catToy = null;
			}
		}

		if (mouseToy) {
			var tPos = mouseToy.transform.localPosition;
			if (!contains.ContainsPoint(tPos)) {
				UnityEngine.Object.Destroy(mouseToy);
				mouseToy = null;
			}
		}

		int index2 = 0;
		// friendly tracks the area left as each cut-off piece is subtracted, so each tween reports
		// progress up to that piece. With startArea 40, curArea 30 and pieces of 5 then 3,
		// progress is 0.375 then 0.45, with delays 0.1 and 0.2 when nothing escaped.
		var friendly = curArea;
		if (additionalDelay == 0) {
			additionalDelay = 0.1f;
		}

		foreach (var p in newPolygons) {
			if (p != contains) {
				var cheese = MeshGenerator.CheeseGo(p, polygon, mat, matShadow, height);

				friendly -= Geometry.Area(p);
				screen.root.StartCoroutine(CheeseTween(cheese, (index2++) * 0.1f + additionalDelay, 1 - friendly / startArea));
			}
		}

		// Rebuilding from the kept piece resets points, curArea, bounds and collider for the next
		// cut.
		CreateMesh(contains);

		return true;
	}

	/// <summary>
	/// After the delay, flies a cut piece for 1 second along a spline from its position, out 1.5
	/// toward the camera, to a screen point near the lower left at depth 2, while rotating and
	/// shrinking it to 0.1. The path is relative to the starting position; when the flight ends,
	/// progress is applied and the piece is destroyed.
	/// </summary>
	IEnumerator CheeseTween(GameObject piece, float delay, float progress) {
		var targetPoint = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.2f, Screen.height * 0.16f, 2));

		var points1 = new[] {new Vector3(0, 0, 0), new Vector3(0, 0, -1.5f), targetPoint - piece.transform.position};
		var path1 = new GoSpline(points1);

		Go.to(piece.transform, 1f, new GoTweenConfig()
			.setDelay(delay)
			.positionPath(path1, true, GoLookAtType.None)
			.setEaseType(GoEaseType.CubicIn));
		Go.to(piece.transform, 1f, new GoTweenConfig()
			.setDelay(delay)
			.localRotation(Quaternion.AngleAxis(150, Vector3.left))
			.setEaseType(GoEaseType.CubicIn));
		Go.to(piece.transform, 1f, new GoTweenConfig()
			.setDelay(delay)
			.scale(new Vector3(0.1f, 0.1f, 0.1f))
			.setEaseType(GoEaseType.CubicIn));

		yield return new WaitForSeconds(delay);
		Sounds.PlaySound("mouse sounds/woosh_2");
		yield return new WaitForSeconds(1f);
		screen.SetProgress(progress);
		UnityEngine.Object.Destroy(piece.gameObject);
	}

	/// <summary>
	/// Returns the index of the first edge, including the closing one, that contains point, or -1;
	/// inserting at that index plus one puts the point between the edge's two vertices.
	/// </summary>
	private static int FindIntersectingIndex(List<Vector2> polygon, Vector2 point) {
		for (var i = 0; i < polygon.Count; i++) {
			if (polygon[i].PointIsOnSegment(polygon[(i + 1) % polygon.Count], point)) {
				return i;
			}
		}

		return -1;
	}

	private static void DebugLine(List<Vector2> p, Color color) {
		for (var i = 0; i < p.Count; i++) {
			Debug.DrawLine(p[i], p[(i + 1) % p.Count], color, 1f);
		}
	}

	/// <summary>
	/// Skips a point within eps of the last or the first point, so endpoints shared by cut and
	/// outline are not repeated and the ring is not closed with a duplicate.
	/// </summary>
	private static void AddToList(List<Vector2> list, Vector2 point) {
		if (list.Count == 0 || Vector2.Distance(list[list.Count - 1], point) > eps && Vector2.Distance(list[0], point) > eps) {
			list.Add(point);
		}
	}

	/// <summary>
	/// Tests in polygon-local coordinates against the current outline.
	/// </summary>
	public bool ContainsPoint(Vector2 p) {
		return points.ToList().ContainsPoint(p);
	}

	/// <summary>
	/// Sets every current character's speedScale for the duration, then restores it to 1; isSlow
	/// blocks another slow power in the meantime. Characters added later are not scaled.
	/// </summary>
	IEnumerator SlowCoroutine(float value, float time) {
		isSlow = true;
		mouses.ForEach(m => m.speedScale = value);
		yield return new WaitForSeconds(time);
		mouses.ForEach(m => m.speedScale = 1);
		isSlow = false;
	}

	/// <summary>
	/// Starts a power by name and returns whether it started; its checks match CanPower, so the two
	/// must be changed together.
	/// </summary>
	public bool StartPower(string powerName) {
		switch (powerName) {
			case "slow_time":
				if (isSlow) {
					return false;
				}

				Main.root.StartCoroutine(SlowCoroutine(0.5f, 5));
				return true;
			case "slow_time_extra":
				if (isSlow) {
					return false;
				}

				Main.root.StartCoroutine(SlowCoroutine(0.2f, 10));
				return true;
			case "send_mouse_out":
				// Needs at least two characters other than charType 4, so one always remains; the
				// pick uses UnityEngine.Random, not the level-seeded generator.
				var or = mouses.Where(o => o.charType != 4).ToList();
				if (or.Count <= 1) {
					return false;
				}

				var m = or[UnityEngine.Random.Range(0, or.Count)];
				mouses.Remove(m);
				m.Poof();

				return true;
			case "change_size":
				var t = Time.time;
				if (t <= smallTime) {
					return false;
				}

				// Shrinking lasts 6 seconds, and smallTime is also passed to MakeSmall as the end
				// time.
				smallTime = t + 6;

				mouses.ForEach(o => o.MakeSmall(0.5f, smallTime));
				return true;
			case "mouse_bait":
				if (mouseToy) {
					return false;
				}

				Main.root.StartCoroutine(MouseToyCoroutine(8));
				return true;
			case "cat_bait":
				if (catToy || catsLeft == 0) {
					return false;
				}

				Main.root.StartCoroutine(CatToyCoroutine(8));
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Draws random points in the width-by-height box until one lies inside the outline, then
	/// places the bait there with a scale-in. The bait is removed after the given seconds unless it
	/// was already replaced.
	/// </summary>
	IEnumerator MouseToyCoroutine(float seconds) {
		var pos = Vector2.zero;
		while (true) {
			pos = new Vector2(UnityEngine.Random.value * width, UnityEngine.Random.value * height);
			if (ContainsPoint(pos)) {
				break;
			}
		}

		var toy = mouseToy = ResourceLoader.Instantiate("mouse_bait", polygon);
		mouseToy.transform.localPosition = pos;
		// Go.defaultEaseType is global, so this also changes the ease of later tweens that rely on
		// the default.
		Go.defaultEaseType = GoEaseType.CubicIn;
		mouseToy.transform.scaleFrom(0.3f, mouseToy.transform.localScale * 0.1f);

		yield return new WaitForSeconds(seconds);
		// A cut may have taken this bait and a new one been placed since.
		if (mouseToy != toy) {
			yield break;
		}

		if (mouseToy) {
			UnityEngine.Object.Destroy(mouseToy);
		}

		mouseToy = null;
	}

	/// <summary>
	/// Same placement and timing as MouseToyCoroutine, but for the cat bait.
	/// </summary>
	IEnumerator CatToyCoroutine(float seconds) {
		var pos = Vector2.zero;
		while (true) {
			pos = new Vector2(UnityEngine.Random.value * width, UnityEngine.Random.value * height);
			if (ContainsPoint(pos)) {
				break;
			}
		}

		var toy = catToy = ResourceLoader.Instantiate("cat_bait", polygon);
		catToy.transform.localPosition = pos;
		Go.defaultEaseType = GoEaseType.CubicIn;
		catToy.transform.scaleFrom(0.3f, catToy.transform.localScale * 0.1f);

		yield return new WaitForSeconds(seconds);
		// A cut may have taken this bait and a new one been placed since.
		if (catToy != toy) {
			yield break;
		}

		if (catToy) {
			UnityEngine.Object.Destroy(catToy);
		}

		catToy = null;
	}

	/// <summary>
	/// Runs the same checks as StartPower without starting anything.
	/// </summary>
	public bool CanPower(string powerName) {
		switch (powerName) {
			case "slow_time":
				if (isSlow) {
					return false;
				}

				return true;
			case "slow_time_extra":
				if (isSlow) {
					return false;
				}

				return true;
			case "send_mouse_out":
				var or = mouses.Where(o => o.charType != 4).ToList();
				if (or.Count <= 1) {
					return false;
				}

				return true;

			case "change_size":
				var t = Time.time;
				if (t <= smallTime) {
					return false;
				}

				return true;
			case "mouse_bait":
				if (mouseToy) {
					return false;
				}

				return true;
			case "cat_bait":
				if (catToy || catsLeft == 0) {
					return false;
				}

				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Distance from the outline, in the polygon-local coordinates that the collider points use.
	/// </summary>
	public float DistanceFromWalls(Vector2 point) {
		return MinDistFromCollider(point, edgeCollider);
	}

	/// <summary>
	/// Takes the minimum over consecutive point pairs; because CreateMesh repeats the first vertex,
	/// the closing edge is included. With fewer than two points it returns 100000.
	/// </summary>
	private static float MinDistFromCollider(Vector2 point, EdgeCollider2D collider) {
		var result = 100000f;
		for (var i = 0; i < collider.points.Length - 1; i++) {
			result = Mathf.Min(result, Geometry.PointSegmentDistance(collider.points[i], collider.points[i + 1], point));
		}

		return result;
	}

	/// <summary>
	/// A result of 100000 means there are no obstacles.
	/// </summary>
	public float DistanceFromObstacles(Vector2 point) {
		var result = 100000f;
		foreach (var obstacle in obstacles) {
			var collider = obstacle.go.GetComponent<EdgeCollider2D>();
			result = Mathf.Min(result, MinDistFromCollider(point, collider));
		}

		return result;
	}
}
