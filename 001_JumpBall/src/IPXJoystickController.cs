/*
 * On iPhone X, shifts the joystick, its placeholder and the dynamic area 88 units right, and the
 * jump and firework buttons 88 units left. This runs once in Start and matches the 88-unit side
 * margin that iPhoneXScreenController applies.
 */
using UnityEngine;

public class IPXJoystickController : MonoBehaviour
{
	public GameObject joystick;
	public GameObject jPlaceholder;
	public GameObject dynamicArea;
	public GameObject jumpBtn;
	public GameObject fireworkBtn;
	
	void Start ()
	{
		if (jumpBtn != null && joystick != null && jPlaceholder != null && dynamicArea != null && ConfigManager.Instance.isIPhoneX) {
			// Each shift is relative to the position the object has when Start runs.
			joystick.transform.position = new Vector3(joystick.transform.position.x + 88, joystick.transform.position.y, joystick.transform.position.z);
			jPlaceholder.transform.position = new Vector3(jPlaceholder.transform.position.x + 88, jPlaceholder.transform.position.y, jPlaceholder.transform.position.z);
			dynamicArea.transform.position = new Vector3(dynamicArea.transform.position.x + 88, dynamicArea.transform.position.y, dynamicArea.transform.position.z);
			jumpBtn.transform.position = new Vector3(jumpBtn.transform.position.x - 88, jumpBtn.transform.position.y, jumpBtn.transform.position.z);
			fireworkBtn.transform.position = new Vector3(fireworkBtn.transform.position.x - 88, fireworkBtn.transform.position.y, fireworkBtn.transform.position.z);
		}
	}

	void Update ()
	{
	
	}	
}
