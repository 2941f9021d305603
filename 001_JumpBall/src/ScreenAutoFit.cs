/*
 * At start, compares the screen's aspect ratio with the 1334 by 750 reference. It sets the
 * CanvasScaler on the same object to match height or width and stores the resulting scale in a
 * static field.
 */
using JumpBall;
using UnityEngine;
using UnityEngine.UI;

public class ScreenAutoFit : MonoBehaviour
{
	public static float UIOriginalScale;

	private void Start()
	{
		// 原美术图尺寸
		float wInit = 1334;
		float hInit = 750;

		float w = 0;
		float h = 0;
		float r = 0;

		w = Screen.width;
		h = Screen.height;
		
		float aInit = wInit / hInit;
		float a = w / h;
		
		CanvasScaler c = this.transform.GetComponent<CanvasScaler>();
			
		
		// A 1024x768 screen is narrower than the reference, so height decides and the scale is
		// 768/750 = 1.024.
		if (a < aInit)
		{
			c.matchWidthOrHeight = 1;
			UIOriginalScale = h / hInit;
			Debug.LogFormat("----------------------------------------match height 1");
		}
		else
		{
			c.matchWidthOrHeight = 0;
			UIOriginalScale = w / wInit;
			Debug.LogFormat("----------------------------------------match height 0");
		}
	}

	private void Update()
	{
	}
}
