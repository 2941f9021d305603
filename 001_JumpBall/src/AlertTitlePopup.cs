/*
 * Sets a title string on the Text component of Title and then opens the popup through the
 * inherited CustomPopup open methods. It takes either one confirm action or a cancel and confirm
 * pair, and opens either normally or in a canvas. AlertPopup calls these overloads after setting
 * its description.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertTitlePopup : CustomPopup
{
	public GameObject Title;

	public void OpenWithData(string titleStr, System.Action confirmAction)
	{
		Text t = Title.GetComponent<Text>();
		t.text = titleStr;

		OpenWithAction(confirmAction);
	}

	public void OpenWithData(string titleStr, System.Action cancelAction, System.Action confirmAction)
	{
		Text t = Title.GetComponent<Text>();
		t.text = titleStr;

		OpenWithActions(cancelAction, confirmAction);
	}

	public void OpenInCanvasWithData(string titleStr, System.Action confirmAction)
	{
		Text t = Title.GetComponent<Text>();
		t.text = titleStr;

		OpenInCanvasWithAction(confirmAction);
	}

	public void OpenInCanvasWithData(string titleStr, System.Action cancelAction, System.Action confirmAction)
	{
		Text t = Title.GetComponent<Text>();
		t.text = titleStr;

		OpenInCanvasWithActions(cancelAction, confirmAction);
	}
}
