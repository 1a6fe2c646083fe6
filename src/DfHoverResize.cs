/*
 * Enlarges resizeThis, or this object when none is set, by 10% while this object's dfControl is
 * pressed and restores the saved scale on release. Each click plays audioName through Sounds.
 */
using UnityEngine;

public class DfHoverResize : MonoBehaviour 
{
	public GameObject resizeThis;

	void Start()
	{
		if(resizeThis == null)
		{
			resizeThis = gameObject;
		}

		element = resizeThis.GetComponent<dfControl>();

		var sender = gameObject.GetComponent<dfControl>();
		sender.MouseDown += (control, @event) => 
		{
			// Stops a second press from growing the scale again and overwriting the saved
			// original.
			if(isDown)
				return;

			isDown = true;
			originalScale = element.transform.localScale;
			element.transform.localScale *= 1.1f;
		};

		sender.MouseUp += (control, @event) => 
		{
			if(! isDown)
				return;

			isDown = false;
			element.transform.localScale = originalScale;
		};

		sender.Click += (control, @event) => 
		{
            Sounds.PlaySound(audioName);
		};
	}

	public string audioName = "button clicks/elastic_hair_band_drop_on_table_w2";
	private dfControl element;
	private Vector3 originalScale;
	bool isDown;
}
