// The host's part: as Unity's player would, it loads the scene (an object with Main) on a 480x800
// screen, then turns typed commands into input, each run through the stand-in loop at 60 frames a
// second. Commands: click NAME (or PATH/NAME, or a settings toggle's text), swipe X1 Y1 X2 Y2
// (screen pixels, origin bottom left), wait SECONDS, back, show (the shown controls, the music and
// the table's texture; in play the characters, hints, baits and the textured cheese), quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads commands from standard input one line at a time; each command feeds input to Host and then
/// steps enough frames for the game to react before the next line is read.
/// </summary>
static class Program {
	/// <summary>
	/// frames counts every frame stepped so far, and frame n is due n/60 seconds after clock
	/// started, so the pace follows the running total rather than each call alone.
	/// </summary>
	static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
	static long frames;

	// Frames keep to real time, as on a device, so that the network answers in game time too.
	static void Step(int count = 1) {
		for (var i = 0; i < count; i++) {
			// Frame 90 is due at 1.5 s. If the clock reads 1.48 s the loop sleeps 20 ms; if it is
			// already past 1.5 s it steps at once, so frames behind schedule run back to back
			// until they catch up.
			var due = TimeSpan.FromSeconds(++frames / 60.0) - clock.Elapsed;
			if (due > TimeSpan.Zero) System.Threading.Thread.Sleep(due);
			Host.Step();
		}
	}

	static void Main() {
		// The invariant culture makes float.Parse read "1.5" and the "0.00" formats print a dot,
		// whatever the machine's locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Host.SetScreenSize(480, 800);
		// Main builds the scene in its Start; the 30 frames after it, half a second, let the first
		// screen appear before any command is read.
		new GameObject("Main").AddComponent<global::Main>();
		Step(30);
		string line;
		// Reading stops at the end of input or once Application.quitting is set.
		while (!Application.quitting && (line = Console.ReadLine()) != null) {
			// The line is split into at most two parts, so everything after the first space stays
			// whole, such as a toggle text that has a space in it.
			var words = line.Trim().Split(' ', 2);
			var rest = words.Length > 1 ? words[1] : "";
			switch (words[0]) {
				case "click":
					Click(rest);
					break;
				case "swipe":
					// Expects x1 y1 x2 y2, separated by single spaces.
					var n = rest.Split(' ').Select(float.Parse).ToArray();
					Swipe(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]));
					break;
				case "wait":
					// Seconds become frames at 60 per second, truncated: wait 0.5 steps 30 frames,
					// and wait 0.01 steps none.
					Step((int)(float.Parse(rest) * 60));
					break;
				case "back":
					// Escape is the back key; six frames, a tenth of a second, follow so the
					// screen can respond.
					Host.PressKey(KeyCode.Escape);
					Step(6);
					break;
				case "show":
					Show();
					break;
				case "quit":
					// Returns straight away, so "The game quit." is printed only when the game
					// quit by itself.
					return;
				case "":
					break;
				default:
					Console.WriteLine("Unknown command: " + words[0]);
					break;
			}
		}
		if (Application.quitting) Console.WriteLine("The game quit.");
	}

	/// <summary>
	/// Walks depth first, parent before children. A hidden control's children are still visited, so
	/// each one is judged by its own IsShown.
	/// </summary>
	static IEnumerable<dfControl> Shown(Transform t) {
		var control = t.GetComponent<dfControl>();
		if (control != null && control.IsShown) yield return control;
		for (var i = 0; i < t.childCount; i++)
			foreach (var c in Shown(t.GetChild(i))) yield return c;
	}

	/// <summary>
	/// Root comes before the overlay, so its matches come first in Click and Show.
	/// </summary>
	static IEnumerable<dfControl> Screens => new[] { global::Main.root, global::Main.rootOverlay };

	static void Click(string path) {
		IEnumerable<dfControl> found = Screens;
		// Each segment searches anywhere below the previous segment's matches, at any depth:
		// "Panel/Play" finds shown Play controls below a shown Panel. Excluding c keeps a control
		// from matching itself.
		foreach (var name in path.Split('/'))
			found = found.SelectMany(c => Shown(c.transform).Where(s => s != c && s.name == name)).ToList();
		// When several controls match, the first in depth-first order, root before overlay, gets
		// the tap.
		var control = found.FirstOrDefault();
		if (control != null) control.Tap();
		else if (Host.toggles.ContainsKey(path)) Host.ClickToggle(path);
		else Console.WriteLine("No shown control: " + path);
		Step(6);
	}

	static void Swipe(Vector2 from, Vector2 to) {
		const int frames = 10;
		// Eleven pressed positions, for i = 0 to 10, one per frame: a swipe from (0,0) to (100,0)
		// presses at x 0, 10, ..., 100, and the release at the end point follows.
		for (var i = 0; i <= frames; i++) {
			var p = Vector3.Lerp(from, to, i / (float)frames);
			Host.SetPointer(p.x, p.y, true);
			Step();
		}
		Host.SetPointer(to.x, to.y, false);
		Step(6);
	}

	static void Show() {
		// Prints an empty name when no screen is current.
		Console.WriteLine("Screen: " + global::Main.sm.currentScreen?.containerName);
		// The two roots themselves are left out, and only their shown descendants are listed.
		foreach (var c in Screens.SelectMany(s => Shown(s.transform)).Where(c => c != global::Main.root && c != global::Main.rootOverlay)) {
			var text = c is dfLabel l ? l.Text : c is dfButton b ? b.Text : null;
			var details = new List<string>();
			// Only labels and buttons carry text; line breaks become spaces so that each control
			// stays on one output line.
			if (!string.IsNullOrEmpty(text)) details.Add("\"" + text.Replace("\n", " ") + "\"");
			if (c is dfSprite s && !string.IsNullOrEmpty(s.SpriteName)) details.Add("sprite " + s.SpriteName);
			if (c is dfProgressBar p) details.Add("value " + p.Value.ToString("0.00"));
			// Opacity is listed only when it is below 1.
			if (c.Opacity < 1) details.Add("opacity " + c.Opacity.ToString("0.0"));
			Console.WriteLine("  " + c.name + (details.Count > 0 ? ": " + string.Join(", ", details) : ""));
		}
		foreach (var music in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying))
			Console.WriteLine("  music " + music.clip.name);
		// backgroundTable is null until Main's Start has run.
		var table = global::Main.backgroundTable?.renderer.material.mainTexture;
		if (table != null) Console.WriteLine("  table " + table.name);
		foreach (var toggle in Host.toggles) Console.WriteLine("  [" + (toggle.Value ? "x" : " ") + "] " + toggle.Key);
		var camera = Camera.main;
		// Without a main camera no world position can be turned into pixels, so the in-play part
		// is skipped.
		if (camera == null) return;
		foreach (var mouse in UnityEngine.Object.FindObjectsOfType<Mouse>())
			Console.WriteLine("  " + mouse.name.Replace("(Clone)", "") + " type " + mouse.charType + " at " + Pixels(camera, mouse.transform.position));
		// A hint is an Animator whose parent is named "finger(Clone)"; its state is printed along
		// with its position.
		foreach (var hand in UnityEngine.Object.FindObjectsOfType<Animator>().Where(a => a.transform.parent?.name == "finger(Clone)"))
			Console.WriteLine("  finger " + hand.state + " at " + Pixels(camera, hand.transform.position));
		foreach (var mark in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name is "X(Clone)" or "mouse_bait(Clone)" or "cat_bait(Clone)"))
			Console.WriteLine("  " + mark.name.Replace("(Clone)", "") + " at " + Pixels(camera, mark.transform.position));
		// The cheese is the object that has both an EdgeCollider2D and a MeshFilter. Its edge
		// points are local, so TransformPoint moves them into world space before Pixels.
		foreach (var cheese in UnityEngine.Object.FindObjectsOfType<EdgeCollider2D>().Where(e => e.GetComponent<MeshFilter>() != null))
			Console.WriteLine("  cheese " + string.Join(" ", cheese.points.Select(p => Pixels(camera, cheese.transform.TransformPoint(p)))) +
				", texture " + cheese.renderer.material.mainTexture?.name);
	}

	/// <summary>
	/// Returns screen pixels, origin bottom left, rounded to whole numbers; the depth that
	/// WorldToScreenPoint returns is dropped.
	/// </summary>
	static string Pixels(Camera camera, Vector3 world) {
		var p = camera.WorldToScreenPoint(world);
		return string.Format("({0:0},{1:0})", p.x, p.y);
	}
}
