/*
 * Moves one wandering game piece on a 2D rigidbody at a constant speed, picks a random heading
 * when it stalls, bounces off contacts with a small random skew and turns its sprite toward its
 * velocity. A click acts by charType: types 1 and 4 turn, type 2 jumps, type 3 calls eatObstacles
 * and becomes type 1. Turning and jumping run as coroutines that zero the velocity and set
 * isRotating, which pauses FixedUpdate's stall check. Jump and shrink states end in FixedUpdate
 * only once the piece is clear of obstacles, and RecalculateScale merges both into the scale.
 */
using UnityEngine;
using System.Collections;
using System;

public class Mouse : MonoBehaviour {
	
	public float speed = 5f;
	private Vector3 prevPos;
	public float radius;
	private bool isJumping;
	private bool isSmall;
	private float jumpTime;
	public int charType = 1;
	public float speedScale = 1f;
	private Vector3 originalChildScale;
	private Vector3 originalScale;
	private Vector2 lastPos;
	private Vector2 velocity;
	private Animator animator;
	private bool isRotating;
	public System.Action<Vector2, float> eatObstacles;
	private bool disabled;
	private float smallEndTime;
	private float smallRatio = 0.5f;
	/// <summary>
	/// One interval gates toy steering for both toys; charType picks which toy applies, so only one
	/// check can fire.
	/// </summary>
	private TimeInterval interval = new TimeInterval(-1000, 0, 0);
	private float nextDelay = 0.3f;
	public Game game;
	/// <summary>
	/// Read only when Settings.SEED is set, so it must be assigned before the first random draw in
	/// Start.
	/// </summary>
	public System.Random random;
	public delegate void Click();
	public event Click onClick;

	// Use this for initialization
	void Start () {
		originalChildScale = transform.GetChild(0).localScale;
		originalScale = transform.localScale;
		SetVelocity(AngleToVector(RandomAngle()));
		// Measured once in world scale, so MakeSmall does not shrink the radius used by the
		// overlap tests.
		radius = (collider2D as CircleCollider2D).radius * transform.localScale.x;
		lastPos = transform.localPosition;
		animator = transform.GetChild(0).GetComponent<Animator>();
	}
	
	/// <summary>
	/// Normalizes and then scales, so every nonzero heading moves at speed * speedScale; a zero
	/// vector stays zero. The cached copy feeds OnCollisionEnter2D and JumpCoroutine.
	/// </summary>
	void SetVelocity (Vector2 vel) {
		vel = vel.normalized * speed * speedScale;
		rigidbody2D.velocity = vel;
		velocity = vel;
	}

	float randomFloat () {
		if (Settings.SEED)
			return (float)random.NextDouble();
		return UnityEngine.Random.value;
	}
	
	public void Clicked () {
		if (onClick != null)
			onClick();
		if (charType == 1 || charType == 4) {
			if (charType != 4)
				Sounds.PlaySound("mouse sounds/mouse_squeak");
			// The random value is in [0, π/2); after the next line adds the heading plus π/4, the
			// new heading is 45° to 135° counterclockwise of the current one. For example, facing
			// 0° with a draw of 0.5 gives 45° + 45° = 90°.
			float angle = randomFloat() * Mathf.PI / 2;
			angle += Mathf.Deg2Rad * transform.localRotation.eulerAngles.z + Mathf.PI / 4;
			// Cancels any turn or jump in progress, so a new click restarts the turn.
			StopAllCoroutines();
			StartCoroutine(RotateCoroutine(angle));
		}
		else if (charType == 2)
			Jump();
		else if (charType == 3) {
			Sounds.PlaySound("mouse sounds/blood_splat");
			eatObstacles(transform.localPosition, 1f);
			transform.GetChild(0).gameObject.renderer.material.color = new Color(0.6f, 0.8f, 0.2117647f);
			charType = 1;
			GameObject particle = ResourceLoader.Instantiate("Particles/pelesis particle", transform.position, Quaternion.identity);
			particle.transform.parent = transform;
		}
	}
	
	void FixedUpdate () {
		
		if (disabled)
			return;
			
		Vector2 vel = rigidbody2D.velocity;
		// Re-normalizes every physics step so that contacts cannot change the speed.
		if (vel.magnitude > 0.00001f)
			SetVelocity(vel.normalized); // bugfix for car mouse bug
		
		if (!isRotating) {
			// lastPos updates only while not rotating, so a piece that did not move over one step
			// gets a random heading.
			if (Vector2.Distance(lastPos, transform.localPosition) < 0.000001)
				SetVelocity(AngleToVector(RandomAngle()));
		}

		// The jump ends only after 0.9 s and once the piece no longer overlaps an obstacle, so it
		// never lands inside one; until then it stays on the flying layer.
		if (isJumping && Time.time - jumpTime > 0.9f) {
			if (!OverlapsWithObstacles()) {
				isJumping = false;
				gameObject.layer = Layer.MOBS;
				RecalculateScale ();
				animator.Play("Walk");
			}
		}

		if (isSmall && Time.time > smallEndTime) {
			if (!OverlapsWithObstaclesAndWalls()) {
				isSmall = false;
				RecalculateScale ();
			}
		}

		Vector2 pos = transform.localPosition;
		if (!isRotating)
			lastPos = pos;
		// Steers toward the toy at most once per nextDelay; the delay is then redrawn in 0.3 to
		// 0.4 s.
		if (game.mouseToy && charType != 4 && interval.ExecuteIfPassed(nextDelay)) {
			nextDelay = 0.3f + randomFloat() * 0.1f;
			SetVelocity((game.mouseToy.transform.localPosition - transform.localPosition).normalized);
		}
		if (game.catToy && charType == 4 && interval.ExecuteIfPassed(nextDelay)) {
			nextDelay = 0.3f + randomFloat() * 0.1f;
			SetVelocity((game.catToy.transform.localPosition - transform.localPosition).normalized);
		}
	}

	void Update () {
		if (disabled)
			return;
		Vector2 vel = rigidbody2D.velocity;
		// Eases toward the heading at rate 10 * deltaTime and skips near-zero velocity, so the
		// facing holds while a coroutine has stopped the piece.
		if (vel.magnitude > 0.00001f) 
			transform.localRotation = Quaternion.Slerp (transform.localRotation, Quaternion.AngleAxis (Mathf.Rad2Deg * Mathf.Atan2 (vel.y, vel.x), Vector3.forward), 10 * Time.deltaTime);
	}
	
	void OnCollisionEnter2D (Collision2D col) {
		// Reflects the cached velocity about the first contact normal, then skews it by up to
		// ±π/20 (±9°).
		Vector3 normal = col.contacts[0].normal;
		Vector3 v = velocity.normalized;
		Vector3 refl = Vector3.Reflect(v, normal).normalized;
		float angle = Mathf.Atan2(refl.y, refl.x);
		angle += (randomFloat() - 0.5f) * Mathf.PI / 10;
		refl = Geometry.AngleToVector(angle);
		SetVelocity(new Vector2(refl.x, refl.y));
	}

	public bool IntersectsWithPoint (Vector2 point, float error = 1f) {
		// error scales the radius: 1 is exact, and larger values loosen the hit test.
		return Vector2.Distance(transform.position, point) < radius * error;
	}

	public bool OverlapsWithObstacles () {
		Vector3 rad = new Vector3 (radius, 0);
		Debug.DrawLine(transform.position + rad, transform.position - rad, new Color(1, 0, 0), 5);
		float dis = game.DistanceFromObstacles(transform.localPosition);
		// 10% margin: with radius 0.5 it counts as overlapping at distance 0.55 or less.
		return dis <= radius * 1.1f;
	}

	public bool OverlapsWithObstaclesAndWalls () {
		float dis = Mathf.Min (game.DistanceFromObstacles (transform.localPosition), game.DistanceFromWalls (transform.localPosition));
		return dis <= radius * 1.1f;
	}

	public void Jump () {
		if (isJumping || isRotating)
			return;
		StartCoroutine(JumpCoroutine());
	}

	/// <summary>
	/// The piece stops. With OTHERS_CONTROL, a drag over 0.3 units within 0.45 s replaces the
	/// random angle. It waits until 0.2 s, slerps until 0.45 s, then moves, and it clears
	/// isRotating only after one physics step.
	/// </summary>
	IEnumerator RotateCoroutine (float target) {
		isRotating = true;

		float startTime = Time.time;
		Vector2 startPoint = game.mousePos;
		float angle = target;
		SetVelocity (Vector2.zero);

		if (Settings.OTHERS_CONTROL) {
			while (true) {
				float mouseMoved = (startPoint - game.mousePos).magnitude;
				if (mouseMoved > .3f) {
					angle = Geometry.VectorToAngle (game.mousePos - startPoint);
					break;
				}
				if (!Input.GetMouseButton (0))
					break;
				if (Time.time - startTime > 0.45f)
					break;
				yield return null;
			}
		}

		// Keeps a pause of at least 0.2 s even when the drag loop ends early.
		while (Time.time - startTime < 0.2f)
			yield return null;

		Quaternion targetRot = Geometry.AngleToQuaternion (angle);
		while (Time.time - startTime < 0.45f) {
			transform.localRotation = Quaternion.Slerp (transform.localRotation, targetRot, 10 * Time.deltaTime);
			yield return null;
		}
		
		SetVelocity(AngleToVector(angle));
		yield return new WaitForFixedUpdate ();
		
		isRotating = false;
	}

	/// <summary>
	/// Keeps the current heading unless a JUMPER_CONTROL drag changes it. The piece then moves at
	/// once on the flying layer, and jumpTime starts FixedUpdate's 0.9 s landing check.
	/// </summary>
	IEnumerator JumpCoroutine () {
		// jerk back
		isRotating = true;

		float startTime = Time.time;
		Vector2 startPoint = game.mousePos;
		// Read from the cached velocity before the next line zeroes it.
		float angle = Geometry.VectorToAngle (velocity);
		SetVelocity(Vector2.zero);

		if (Settings.JUMPER_CONTROL) {
			while (true) {
				float mouseMoved = (startPoint - game.mousePos).magnitude;
				if (mouseMoved > .3f) {
					angle = Geometry.VectorToAngle (game.mousePos - startPoint);
					break;
				}
				if (!Input.GetMouseButton(0))
					break;
				if (Time.time - startTime > 0.45f)
					break;
				yield return null;
			}
		}

		Sounds.PlaySound("mouse sounds/comedy_twang_or_spring_5");
		
		SetVelocity(Geometry.AngleToVector(angle));
		isJumping = true;
		gameObject.layer = Layer.FLYING;
		RecalculateScale ();
		jumpTime = Time.time;
		animator.Play("Jump");

		yield return new WaitForFixedUpdate ();

		isRotating = false;
	}
	
	float RandomAngle () {
		return randomFloat() * Mathf.PI * 2;
	}
	
	Vector2 AngleToVector (float a) {
		return new Vector2(Mathf.Cos (a), Mathf.Sin (a));
	}

	public void Disable () {
		StopAllCoroutines();
		disabled = true;
	}

	/// <summary>
	/// endTime is compared with Time.time, so it is an absolute time. The shrink lasts past it
	/// until the piece is clear of obstacles and walls.
	/// </summary>
	public void MakeSmall (float ratio, float endTime) {
		isSmall = true;
		smallRatio = ratio;
		smallEndTime = endTime;
		RecalculateScale ();
	}

	void RecalculateScale () {
		if (isSmall)
			transform.localScale = originalScale * smallRatio;
		else 
			transform.localScale = originalScale;
		// While jumping, the child sprite is drawn 1.2 times larger on top of any shrink.
		if (isJumping) {
			transform.localScale *= 1.00001f; // "fixes" bug where mouse isnt properly erased from screen resulting in the win animation not playing
			transform.GetChild(0).localScale = originalChildScale * 1.2f;
		}
		else {
			transform.GetChild(0).localScale = originalChildScale;
		}
	}

	public void Poof () {
		GameObject poof = ResourceLoader.Instantiate("Particles/Poof smoke_particle", null, false);
		// Attached to the piece's parent so the effect outlives the Destroy below.
		poof.transform.parent = gameObject.transform.parent;
		poof.transform.position = transform.position;
		Destroy(gameObject);
	}

	public void CatEscape () {
		disabled = true;
		Destroy(rigidbody2D);
		// Flies outward from the world origin to 20 units. Removing the rigidbody and setting
		// disabled stop physics and the update methods from fighting the tween.
		Vector3 endPos = transform.position.normalized * 20;
		Go.to (gameObject.transform, 0.6f, new GoTweenConfig().position(endPos).setEaseType(GoEaseType.CubicIn)).setOnCompleteHandler(delegate {
			Destroy(gameObject);
		});
	}
}
