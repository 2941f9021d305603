/*
 * On iPhone X, insets the Margin rect 88 units on each side and 42 at the bottom;
 * removeBottomMargin sets the bottom inset back to zero.
 */
using UnityEngine;

public class iPhoneXScreenController : MonoBehaviour
{
	public RectTransform Margin;
	
	void Start ()
	{
		if (Margin != null && ConfigManager.Instance.isIPhoneX) {
			Margin.offsetMin = new Vector2(88, 42);
			Margin.offsetMax = new Vector2(-88, 0);
		}
	}

	void Update ()
	{
	
	}

	public void removeBottomMargin ()
	{
		if (Margin != null && ConfigManager.Instance.isIPhoneX) {
			Margin.offsetMin = new Vector2(88, 0);
		}
	}
}
