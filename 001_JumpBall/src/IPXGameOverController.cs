/*
 * On iPhone X, moves the four game-over panels to fixed world y values once in Start, with Left
 * and Right mirrored at -441 and 441. Nothing moves unless all four are assigned.
 */
using UnityEngine;

public class IPXGameOverController : MonoBehaviour
{
	public GameObject Top;
	public GameObject Left;
	public GameObject Right;
	public GameObject Bottom;

	void Start ()
	{
		if (Top != null && Left != null && Right != null && Bottom != null && ConfigManager.Instance.isIPhoneX) {
			Top.transform.position = new Vector3 (Top.transform.position.x, 154, Top.transform.position.z);
			Left.transform.position = new Vector3 (Left.transform.position.x, -441, Left.transform.position.z);
			Right.transform.position = new Vector3 (Right.transform.position.x, 441, Right.transform.position.z);
			Bottom.transform.position = new Vector3 (Bottom.transform.position.x, -178, Bottom.transform.position.z);
		}
	}

	void Update ()
	{
	
	}
}
