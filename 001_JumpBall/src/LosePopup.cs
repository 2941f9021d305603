/*
 * WinPopup variant that writes the killer text into killBy's Text component, then opens with
 * WinPopup's result fields and callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class LosePopup : WinPopup
{
    public GameObject killBy;

    public void OpenWithData(string kbStr, string rankStr, string wStr, string killStr, string dieStr, string reStr, string winStr, System.Action cancelAction, System.Action confirmAction)
    {
        Text KBText = killBy.GetComponent<Text>();
        KBText.text = kbStr;

        OpenWithData(rankStr, wStr, killStr, dieStr, reStr, winStr, cancelAction, confirmAction);
    }
}
