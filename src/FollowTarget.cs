/*
 * Copies the target's position every frame and destroys itself when the target is null or
 * destroyed.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour 
{
    public GameObject target;
    
    void Update () 
    {
        if (target==null)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = target.transform.position;
    }
    
}
