/*
 * On iPhone X, shifts this object 88 units left once in Start.
 */
using UnityEngine;

public class IPXUserColor : MonoBehaviour
{
	void Start ()
	{
		if (ConfigManager.Instance.isIPhoneX) {
			gameObject.transform.position = new Vector3(gameObject.transform.position.x - 88, gameObject.transform.position.y, gameObject.transform.position.z);
		}
	}

	void Update ()
	{
	
	}
}
