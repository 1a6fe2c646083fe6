/*
 * On Start, tweens the transform's scale to target over duration seconds after delay, with
 * cubic-in easing.
 */
using UnityEngine;

public class ScaleAnimation : MonoBehaviour
{
	public float delay;
	public float target = 0.5f;
	public float duration = 1;

	void Start()
	{
		Go.to(transform, duration,
			new GoTweenConfig().scale(target, false).setEaseType(GoEaseType.CubicIn).setDelay(delay));
	}
}
