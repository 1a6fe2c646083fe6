/*
 * Scales the transform uniformly to fit its dfControl, using the smaller of width/200 and
 * height/200 and recomputing on every size change; e.g. 400×300 gives scale 1.5.
 */
using UnityEngine;

public class DfGoScale : MonoBehaviour {


    private dfControl control;
    private bool started;

	void Start () 
    {
        started = true;
        control = GetComponent<dfControl>();
        control.SizeChanged += (dfControl dfControl, Vector2 value) => { Recalculate(); };
        Recalculate();   
	}

    public void Recalculate()
    {
        // Skips calls made before Start has fetched control.
        if (!started)
            return;

        var width = control.Width/200;
        var height = control.Height / 200;
        gameObject.transform.localScale = Vector3.one*Mathf.Min(width, height);
    }
}
