/*
 * Extends the title popup with a description: each overload writes the description into the Text
 * component on Descrioption, then hands the title and actions to the matching AlertTitlePopup
 * overload, which sets the title and opens the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertPopup : AlertTitlePopup
{
	/// <summary>
	/// Must carry a Text component, since every overload fetches it with GetComponent on each call.
	/// </summary>
	public GameObject Descrioption;

	public void OpenWithData(string titleStr, string descStr, System.Action confirmAction)
	{
		Text desc = Descrioption.GetComponent<Text>();
		desc.text = descStr;

		OpenWithData(titleStr, confirmAction);
	}

	public void OpenWithData(string titleStr, string descStr, System.Action cancelAction, System.Action confirmAction)
	{
		Text desc = Descrioption.GetComponent<Text>();
		desc.text = descStr;

		OpenWithData(titleStr, cancelAction, confirmAction);
	}

	public void OpenInCanvasWithData(string titleStr, string descStr, System.Action confirmAction)
	{
		Text desc = Descrioption.GetComponent<Text>();
		desc.text = descStr;

		OpenInCanvasWithData(titleStr, confirmAction);
	}

	public void OpenInCanvasWithData(string titleStr, string descStr, System.Action cancelAction, System.Action confirmAction)
	{
		Text desc = Descrioption.GetComponent<Text>();
		desc.text = descStr;

		OpenInCanvasWithData(titleStr, cancelAction, confirmAction);
	}
}
