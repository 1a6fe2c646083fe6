/*
 * Whenever this object's dfControl changes size, calls Recalculate on every AspectRatio component
 * beneath it, inactive ones included.
 */
using UnityEngine;

public class AspectRatioResizer : MonoBehaviour
{
	void Start()
	{
		var control = gameObject.GetComponent<dfControl>();
		control.SizeChanged += (dfControl dfControl, Vector2 value) =>
		{
			RecalculateRecursive(gameObject);
		};
	}

	public static void RecalculateRecursive(GameObject go)
	{
		var aspectRatios = go.GetComponentsInChildren<AspectRatio>(true);
		foreach (var ratio in aspectRatios)
		{
			ratio.Recalculate();
		}
	}
}
