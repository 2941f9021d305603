/*
 * Shows a purchase confirmation on the base alert popup. Each overload first writes the price into
 * the Text component on the Price object. It then opens the alert with the localized
 * "^POPS_CONFIRM_BUY" title, the given description and the callbacks.
 */
using System;
using Honeti;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BuyAlertPopup : AlertPopup
{
    public GameObject Price;

    public void OpenWithData(string descStr, int price, Action confirmAction)
    {
        // Price must carry a Text component, because the price label is written before the popup
        // opens.
        Text text = Price.GetComponent<Text>();
        text.text = price.ToString();
        OpenWithData(Honeti.I18N.instance.getValue("^POPS_CONFIRM_BUY"), descStr, confirmAction);
    }

    public void OpenWithData(string descStr, int price, Action cancelAction, Action confirmAction)
    {
        Text text = Price.GetComponent<Text>();
        text.text = price.ToString();
        OpenWithData(Honeti.I18N.instance.getValue("^POPS_CONFIRM_BUY"), descStr, cancelAction, confirmAction);
    }
}
