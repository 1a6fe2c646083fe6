/*
 * Keeps this object over the target's on-screen position. The target's screen point from
 * mainCamera is mapped back into world space through targetCamera, which defaults to the first
 * dfGUI manager's render camera. The object destroys itself once the target is gone.
 */
using UnityEngine;
using System.Linq;

public class FollowOnOtherCamera : MonoBehaviour 
{
    public Camera mainCamera;
    public Camera targetCamera;
    public GameObject target;

    void Start()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        if (targetCamera == null)
        {
            targetCamera = dfGUIManager.ActiveManagers.First().RenderCamera;
        }
    }

    void Update () 
    {
        if (target==null)
        {
            Destroy(gameObject);
            return;
        }

        var sp = mainCamera.WorldToScreenPoint(target.transform.position);
        transform.position = targetCamera.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0));
	}
}
