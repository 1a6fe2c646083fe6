using UnityEngine;

/// <summary>Keeps its control's width at ratio times its height.</summary>
public class AspectRatio : MonoBehaviour {
	public float ratio = 1;

	public void Recalculate() {
		var control = GetComponent<dfControl>();
		if (control != null) {
			control.Width = control.Height * ratio;
		}
	}
}
