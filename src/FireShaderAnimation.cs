/*
 * Advances the material's _Animation float at 6 units per second and wraps it back below 2π, so
 * the value stays a small angle.
 */
using UnityEngine;

public class FireShaderAnimation : MonoBehaviour
{
    const float max = Mathf.PI * 2;
    private float current;
    private int id;

    void Start()
    {
        id = Shader.PropertyToID("_Animation");
    }
    void Update()
    {
        current += Time.deltaTime*6;
        while (current > max)
        {
            current -= max;
        }

        gameObject.renderer.material.SetFloat(id, current);
    }
}
