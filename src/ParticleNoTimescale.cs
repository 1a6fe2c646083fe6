/*
 * Measures real frame time and, while timeScale is 0, steps the ParticleEmitter manually by that
 * amount with emission on, so particles keep moving during a pause.
 */
using UnityEngine;

public class ParticleNoTimescale : MonoBehaviour {
	
	float lastInterval;
	ParticleEmitter pSystem;
	
	public void Awake()
	{
		lastInterval = Time.realtimeSinceStartup;
		pSystem = gameObject.GetComponent<ParticleEmitter>();
	}
	
	float deltaTime;
	
	public void Update()
	{
		deltaTime = Time.realtimeSinceStartup - lastInterval;
		lastInterval = Time.realtimeSinceStartup;
		
		if(Time.timeScale == 0)
		{
			pSystem.Simulate(deltaTime);
			pSystem.emit = true;
		}
	}
}
