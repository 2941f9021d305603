/*
 * Fires a serializable UnityEvent when a pointer goes down on this object, not on release, so
 * handlers assigned in the Inspector run at the moment of press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

public class PressHandler : MonoBehaviour, IPointerDownHandler
{
	// Event delegates triggered on press.
	[Serializable]
	public class ButtonPressEvent : UnityEvent {}
	
	public ButtonPressEvent OnPress = new ButtonPressEvent();
	
	public void OnPointerDown (PointerEventData eventData)
	{
		OnPress.Invoke ();
	}
}
