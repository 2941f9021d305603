/*
 * Exchange-code popup built on CustomPopup, exposing an input field and message text to its
 * handlers.
 */
using UnityEngine;
using Honeti;
using UnityEngine.UI;

public class ExchangePopup : CustomPopup
{
    public InputField mInputExchangeCode;
    public Text mMsg;
    public void openWithCode(string code)
    {
    }
    public void onExchange()
    {
    }
}
