/*
 * Applies layout settings from the game configuration to dfControl UI elements, and adds small
 * Transform and comparison extension helpers. ConfigPosition and GUIConfig both wait for the
 * configuration to load through onSuccess, then select a sub-config, either by control name or
 * from a list of path entries, and hand it to RectConfig. RectConfig sets flags, z-order and
 * anchor first, then size, and position last, because right and bottom offsets are measured
 * against the control's new size and its parent's size.
 */
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Configuration;
using UnityEngine;

public static class Helpers {
	/// <summary>
	/// Reads the sub-config "game." + name. If that key is missing the control is left untouched,
	/// and nothing runs until the configuration has loaded successfully.
	/// </summary>
	public static void ConfigPosition(string name, dfControl control) {
		LORVARELGame.instance.configuration.onSuccess(cfg => {
			cfg.underlying.optSubConfig("game." + name).each(subcfg => {
				RectConfig(control, subcfg);
			});
		});
	}

	/// <summary>
	/// Every key is optional, and a missing key keeps the control's current value.
	/// </summary>
	static void RectConfig(dfControl control, IConfig subcfg) {
		subcfg.optBool("interactive").each(a => control.IsInteractive = a);
		subcfg.optBool("enabled").each(a => control.IsEnabled = a);
		subcfg.optBool("visible").each(a => control.IsVisible = a);
		subcfg.optBool("can-focus").each(a => control.CanFocus = a);
		subcfg.optBool("auto-focus").each(a => control.AutoFocus = a);
		subcfg.optBool("clip-children").each(a => control.ClipChildren = a);

		subcfg.optInt("zindex").each(a => control.zindex = a);
		// The parsed anchor replaces the whole Anchor value rather than being added to the
		// existing one.
		subcfg.optString("anchor").each(s => {
			AnchorConfig(control, s);
		});

		// Size is applied before position because the right and bottom offsets below read
		// control.Width and control.Height.
		subcfg.optInt("width").each(a => control.Width = a);
		subcfg.optInt("height").each(a => control.Height = a);

		Vector2 parentSize = getParentSize(control);

		// Starting from the current position keeps an axis unchanged when the config gives neither
		// of its offsets.
		float left = control.RelativePosition.x;
		float top = control.RelativePosition.y;
		subcfg.optInt("left").each(a => left = a);
		subcfg.optInt("top").each(a => top = a);
		// Right and bottom are applied after left and top, so they win when both are given.
		// Example: parent width 800, control width 100 and right 20 give left 680.
		subcfg.optInt("right").each(a => left = parentSize.x - control.Width - a);
		subcfg.optInt("bottom").each(a => top = parentSize.y - control.Height - a); 

		control.RelativePosition = new Vector3(left, top);
	}

	/// <summary>
	/// Splits on '|' and matches case-insensitively, OR-ing the flags together, so "Top|Left" gives
	/// Top plus Left. Unknown tokens are ignored and "none" adds nothing, so input with no
	/// recognised token yields None.
	/// </summary>
	static void AnchorConfig(dfControl control, string anchor) {
		string[] anchors = anchor.Split('|');
		dfAnchorStyle finalanchor = dfAnchorStyle.None;
		for (int i = 0; i < anchors.Length; i++) {
			switch (anchors[i].ToLower()) {
				case "top":
					finalanchor |= dfAnchorStyle.Top;
					break;
				case "bottom":
					finalanchor |= dfAnchorStyle.Bottom;
					break;
				case "left":
					finalanchor |= dfAnchorStyle.Left;
					break;
				case "right":
					finalanchor |= dfAnchorStyle.Right;
					break;
				case "all":
					finalanchor |= dfAnchorStyle.All;
					break;
				case "centerhorizontal":
					finalanchor |= dfAnchorStyle.CenterHorizontal;
					break;
				case "centervertical":
					finalanchor |= dfAnchorStyle.CenterVertical;
					break;
				case "proportional":
					finalanchor |= dfAnchorStyle.Proportional;
					break;
				case "none":
					finalanchor |= dfAnchorStyle.None;
					break;
			}
		}
		control.Anchor = finalanchor;
	}

	/// <summary>
	/// Uses the GUI manager's screen size when the control has no parent, so root controls are
	/// positioned against the screen.
	/// </summary>
	public static Vector2 getParentSize(dfControl owner) {
		dfControl parent = owner.Parent;
		if (parent != null) {
			return parent.Size;
		}
		else {
			dfGUIManager manager = owner.GetManager();
			return manager.GetScreenSize();
		}
	}

	/// <summary>
	/// Transform.position returns a Vector3 value, so the whole vector is rebuilt and reassigned
	/// with one world-space component replaced.
	/// </summary>
	public static void SetX(this Transform transform, float x) {
		transform.position = new Vector3(x, transform.position.y, transform.position.z);
	}

	public static void SetY(this Transform transform, float y) {
		transform.position = new Vector3(transform.position.x, y, transform.position.z);
	}

	public static void SetZ(this Transform transform, float z) {
		transform.position = new Vector3(transform.position.x, transform.position.y, z);
	}

	/// <summary>
	/// Same as the setters above, but in the parent's local space.
	/// </summary>
	public static void SetLocalX(this Transform transform, float x) {
		transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
	}

	public static void SetLocalY(this Transform transform, float y) {
		transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
	}

	public static void SetLocalZ(this Transform transform, float z) {
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
	}

	/// <summary>
	/// Unlike Find, this logs an error when the child is missing, yet it still returns null, so
	/// callers must check.
	/// </summary>
	public static Transform FindSafe(this Transform t, string name) {
		Transform result = t.Find(name);

		if (result == null) {
			Debug.LogError(
				"Expected to find child object '" + name +
				"' in '" + t.name + "' but found none"
			);
		}

		return result;
	}

	/// <summary>
	/// Min is tested first, so 5.Clamp(0, 3) returns 3 and -1.Clamp(0, 3) returns 0. If min exceeds
	/// max, a value below min returns min.
	/// </summary>
	public static T Clamp<T>(this T val, T min, T max) where T : System.IComparable<T> {
		if (val.CompareTo(min) < 0) return min;
		else if (val.CompareTo(max) > 0) return max;
		else return val;
	}

	/// <summary>
	/// Each entry in the "game.GUI" list names a control by dotted path and gives its layout under
	/// "rect". Entries whose control cannot be found are skipped silently.
	/// </summary>
	public static void GUIConfig(dfControl root) {
		LORVARELGame.instance.configuration.onSuccess(cfg => {
			cfg.underlying.optSubConfigList("game.GUI").each(c => {
				for (int i = 0; i < c.Count; i++) {
					IConfig elementcfg = c[i];
					string path = elementcfg.getString("path");

					dfControl control = GetControlByPath(root, path);
					if (control == null) continue;

					IConfig rectcfg = elementcfg.getSubConfig("rect");
					RectConfig(control, rectcfg);
				}
			});
		});
	}

	/// <summary>
	/// Walks the dotted path one segment at a time, calling Find on the previous match.
	/// "Panel.Button" finds Panel under root, then Button under Panel, and returns null as soon as
	/// any segment is missing.
	/// </summary>
	static dfControl GetControlByPath(dfControl root, string path) {
		string[] ctls = path.Split('.');
		for (int i = 0; i < ctls.Length; i++) {
			root = root.Find(ctls[i]);
			if (root == null) return null;
		}
	return root;
	}
}
