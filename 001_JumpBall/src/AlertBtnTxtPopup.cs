using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds settable button labels to the base popup; the labels are set before the base open so they
/// show on first display.
/// </summary>
public class AlertBtnTxtPopup : AlertPopup
{
    //currently you can set popup text content and button text content

    public Text confirmText;
    public Text cancelText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OpenWithData(string titleStr, string descStr, string confirmTxt, string cancelTxt, System.Action cancelAction, System.Action confirmAction)
    {
        confirmText.text = confirmTxt;
        cancelText.text = cancelTxt;
        OpenWithData(titleStr, descStr, cancelAction, confirmAction);
    }
}
