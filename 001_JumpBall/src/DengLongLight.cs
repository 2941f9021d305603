using UnityEngine;

public class DengLongLight : MonoBehaviour
{
	public Light dengLongLight;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Range follows the average world scale, so at scale 1 it is 1.5.
		dengLongLight.range = 1.5f * (transform.lossyScale.x + transform.lossyScale.y + transform.lossyScale.z) / 3f;
	}
}
