using UnityEngine;

public class ClickThrough : MonoBehaviour, ICanvasRaycastFilter
{

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
    /// <summary>
    /// Always false, so UI raycasts pass through this graphic to whatever lies beneath.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
       return  false;
    }
}
