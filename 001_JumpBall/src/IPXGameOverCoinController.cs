/*
 * On iPhone X, moves Left and TopRight to fixed world y values once in Start. These are absolute
 * positions, not offsets, and both objects must be assigned.
 */
using UnityEngine;

public class IPXGameOverCoinController : MonoBehaviour
{
	public GameObject Left;
	public GameObject TopRight;
	
	void Start ()
	{
		if (Left != null && TopRight != null && ConfigManager.Instance.isIPhoneX) {
			Left.transform.position = new Vector3 (Left.transform.position.x, -83f, Left.transform.position.z);
			TopRight.transform.position = new Vector3 (TopRight.transform.position.x, -132f, TopRight.transform.position.z);
		}
	}

	void Update ()
	{
	
	}
}
