/*
 * Animates a dfControl between default, hover and pressed multiples of the width and height
 * captured at Start, and raises its ZOrder while it is hovered or pressed. Each mouse handler
 * records the control's current factor, a new target and a start time; Update then lerps from one
 * factor to the other over timeLength.
 */
using UnityEngine;

public class ScaleOnMouseOver : MonoBehaviour {

	dfControl myControl;
	float height;
	float width;
	
	public float sizeDefualt = 1.0f;

	public float sizeOver = 1.3f;

	public float sizePressed = 1.1f;

	float sizeNow;
	float sizeTarget;
	
	public float timeLength = 0.01f;

	float timeStart;

	public int zActive = 1;
	public int zDefualt = 0;

	// Use this for initialization
	void Start () {
		myControl = GetComponent<dfControl>();
		myControl.ZOrder = zDefualt;
		height = myControl.Height;
		width = myControl.Width;
		sizeNow = sizeDefualt;
		sizeTarget = sizeDefualt;
	}
	
	bool over;

	public void OnMouseEnter(dfControl control, dfMouseEventArgs mouseEvent) {
		// Starting from the current ratio rather than the last target lets a new animation pick up
		// mid-transition; e.g. a base height of 100 that is now 115 gives sizeNow 1.15.
		sizeNow = myControl.Height/height;
		sizeTarget = sizeOver;
		timeStart = Time.time;
		myControl.ZOrder = zActive;
		over = true;
	}

	public void OnMouseLeave(dfControl control, dfMouseEventArgs mouseEvent) {
		sizeNow = myControl.Height/height;
		sizeTarget = sizeDefualt;
		timeStart = Time.time;
		myControl.ZOrder = zDefualt;
		over = false;
	}

	public void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent) {
		sizeNow = myControl.Height/height;
		sizeTarget = sizePressed;
		timeStart = Time.time;
		myControl.ZOrder = zActive;
	}

	public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent) {
		sizeNow = myControl.Height/height;

		// On release, the target depends on whether the pointer is still over the control, as
		// tracked by the enter and leave handlers.
		if(over)
		{
			sizeTarget = sizeOver;
			myControl.ZOrder = zActive;
		}
		else
		{
			sizeTarget = sizeDefualt;
			myControl.ZOrder = zDefualt;
		}
		timeStart = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		if(timeStart >= Time.time - timeStart + timeLength)
		{
			
			myControl.Height = (int)height *
			     Mathf.Lerp(sizeNow, sizeTarget, (Time.time - timeStart)/timeLength);
			myControl.Width = (int)width *
			     Mathf.Lerp(sizeNow, sizeTarget, (Time.time - timeStart)/timeLength);
		}
	}
}
