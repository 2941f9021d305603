/*
 * Forwards pointer-down, begin-drag and drag events to an ETCJoystick, so touches on this object
 * steer that joystick. Each event passes its screen position through virtualDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DynamicVirtualPullController : MonoBehaviour, IDragHandler, IBeginDragHandler, IPointerDownHandler {
	public ETCJoystick joystickController;

	void Start () {
	}
	
	void Update () {

	}

	public void OnPointerDown(PointerEventData eventData){
		Debug.LogFormat ("OnPointerDown");
		this.virtualDrag (eventData.position);
	}

	public void OnBeginDrag(PointerEventData eventData){
		Debug.LogFormat ("OnBeginDrag");
		this.virtualDrag (eventData.position);
	}

	public void OnDrag(PointerEventData eventData){
		Debug.LogFormat ("OnDrag");
		this.virtualDrag (eventData.position);
	}

	/// <summary>
	/// Does nothing unless the joystick asks for it. The offset passed is virtualLocalPosition
	/// minus localOrigin.
	/// </summary>
	private void virtualDrag(Vector2 screenPosition){
		if (joystickController.needVirtualOnDrag) {
			joystickController.OnDragOutOfArea (screenPosition, joystickController.virtualLocalPosition - joystickController.localOrigin);
		}
	}
}
