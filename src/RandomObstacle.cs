using UnityEngine;
using System.Collections.Generic;

public class RandomObstacle : MonoBehaviour
{
    public List<Sprite> variants;
	
	// Use this for initialization
	void Start ()
    {
        // Random.Range with ints excludes the upper bound, so every index is valid; an empty list
        // throws.
        GetComponent<SpriteRenderer>().sprite = variants[Random.Range(0, variants.Count)];
        // Each obstacle also receives a random rotation.
        transform.localRotation = Geometry.AngleToQuaternion(Geometry.RandomAngle());
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
