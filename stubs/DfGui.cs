// Stand-in for the df GUI library (dfControl and kin): controls are MonoBehaviours whose hierarchy
// is the transform hierarchy. No layout engine and no drawing; the host taps controls by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Flags]
public enum dfAnchorStyle {
	None = 0, Top = 1, Bottom = 2, Left = 4, Right = 8, All = 15,
	CenterHorizontal = 64, CenterVertical = 128, Proportional = 256
}

public enum dfPivotPoint { TopLeft, MiddleCenter }

public class dfMouseEventArgs { }

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

public class dfAtlas : MonoBehaviour { }

public class dfControl : MonoBehaviour {
	Vector2 size;
	public event MouseEventHandler Click, MouseDown, MouseUp;
	public event PropertyChangedEventHandler<Vector2> SizeChanged;
	public Vector3 RelativePosition;
	public float Opacity { get; set; } = 1;
	public bool IsVisible = true, IsEnabled = true, IsInteractive = true, CanFocus, AutoFocus, ClipChildren;
	public int zindex, ZOrder;
	public dfAnchorStyle Anchor = dfAnchorStyle.Top | dfAnchorStyle.Left;
	public dfPivotPoint Pivot;

	public Vector2 Size {
		get => size;
		set {
			if (value == size) return;
			size = value;
			OnSizeChanged();
		}
	}

	public float Width { get => size.x; set => Size = new Vector2(value, size.y); }
	public float Height { get => size.y; set => Size = new Vector2(size.x, value); }

	// df's Position is relative to the parent with y growing upwards.
	public Vector3 Position {
		get => new Vector3(RelativePosition.x, -RelativePosition.y, RelativePosition.z);
		set => RelativePosition = new Vector3(value.x, -value.y, value.z);
	}

	public void OnSizeChanged() { SizeChanged?.Invoke(this, size); }

	public dfControl Parent => transform.parent?.GetComponent<dfControl>();

	public dfGUIManager GetManager() {
		for (var t = transform; t != null; t = t.parent)
			if (t.GetComponent<dfGUIManager>() is dfGUIManager m) return m;
		return null;
	}

	public T AddControl<T>() where T : dfControl => (T)AddControl(new GameObject(typeof(T).Name).AddComponent<T>());

	public dfControl AddControl(dfControl child) {
		child.transform.parent = transform;
		return child;
	}

	public dfControl Find(string name) => Find<dfControl>(name);

	// Itself, its children, then deeper.
	public T Find<T>(string name) where T : dfControl {
		var level = new List<Transform> { transform };
		while (level.Count > 0) {
			var hit = level.Select(t => t.GetComponent<T>()).FirstOrDefault(c => c != null && c.name == name);
			if (hit != null) return hit;
			level = level.SelectMany(t => t.children).ToList();
		}
		return null;
	}

	/// <summary>Host-facing: whether this control can be seen and tapped now.</summary>
	public bool IsShown {
		get {
			// A modal holds the input until it is popped.
			if (dfGUIManager.modals.Count > 0 && !IsWithin(dfGUIManager.modals.Peek())) return false;
			for (var t = transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) return false;
				var c = t.GetComponent<dfControl>();
				if (c != null && !(c.enabled && c.IsVisible && c.IsEnabled)) return false;
			}
			return true;
		}
	}

	bool IsWithin(dfControl ancestor) {
		for (var t = transform; t != null; t = t.parent)
			if (t == ancestor.transform) return true;
		return false;
	}

	/// <summary>Host-facing: a tap. MouseDown and MouseUp on the control, then Click bubbling up.</summary>
	public bool Tap() {
		if (!IsShown) return false;
		var args = new dfMouseEventArgs();
		// As in Unity, a handler's exception is logged and the game goes on.
		try {
			MouseDown?.Invoke(this, args);
			Signal("OnMouseDown", args);
			MouseUp?.Invoke(this, args);
			Signal("OnMouseUp", args);
			for (var c = this; c != null; c = c.Parent) c.Click?.Invoke(c, args);
		} catch (Exception e) {
			Debug.LogException(e);
		}
		return true;
	}

	void Signal(string method, dfMouseEventArgs args) {
		foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, method, this, args);
	}
}

public class dfPanel : dfControl {
	public dfAtlas Atlas;
}

public class dfSpriteInfo {
	public Vector2 sizeInPixels;
}

public class dfSprite : dfControl {
	public dfAtlas Atlas;
	public string SpriteName;
	// No atlas data here: a sprite keeps the size it has.
	public dfSpriteInfo SpriteInfo => new dfSpriteInfo { sizeInPixels = Size };
}

public class dfLabel : dfControl {
	public string Text = "";
}

public class dfButton : dfControl {
	public string Text = "";
}

public class dfProgressBar : dfControl {
	public float Value;
}

public class dfScrollPanel : dfControl {
	public Vector2 ScrollPosition;
}

// Nothing is drawn, so the tweened value has no target here.
public class dfTweenFloat : MonoBehaviour {
	public void Play() { }
}

public class dfGUIManager : MonoBehaviour {
	internal static readonly Stack<dfControl> modals = new Stack<dfControl>();
	static readonly List<dfGUIManager> managers = new List<dfGUIManager>();
	public Camera RenderCamera;
	public bool MergeMaterials = true;

	public dfGUIManager() { managers.Add(this); }

	public static IEnumerable<dfGUIManager> ActiveManagers => managers.Where(m => m && !m.gameObject.isAsset && m.gameObject.activeInHierarchy);
	public Vector2 GetScreenSize() => new Vector2(Screen.width, Screen.height);
	public static void PushModal(dfControl control) { modals.Push(control); }
	public static void PopModal() { modals.Pop(); }
}
