/*
 * Destroys its GameObject on the first frame at least delay seconds after Start, measured in
 * scaled time.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour
{
	public float delay = 0.3f;

	private float startTime;

	void Start()
	{
		startTime = Time.time;
	}
	
	void Update ()
	{
		if((Time.time - startTime) >= delay)
		{
			Destroy(gameObject);
		}
	}
}
