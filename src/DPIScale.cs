using UnityEngine;

public class DPIScale : MonoBehaviour
{
    public float HeightInCm = 2.0f;
	// Use this for initialization
	void Start ()
    {
        // Both branches are empty, so this method has no effect.
        if(Screen.dpi < 50) //Replace 50 with the lowest dpi you are willing to accept
        {

        }
        else if(Screen.dpi > 50)
        {

        }
	}
	

}
