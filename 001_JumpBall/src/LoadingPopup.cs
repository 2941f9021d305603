/*
 * Loading overlay built on AlertPopup. The short overload shows only the loading bar, hiding the
 * title, description and background. The long overload sets each part's visibility, then opens
 * with no callback. CloseThisPopup closes through Cancel.
 */
using UnityEngine;

public class LoadingPopup : AlertPopup
{
    public GameObject background;
    public GameObject loadingBar;

    public void OpenWithData(string title, string descStr)
    {
        OpenWithData(title, descStr, false, false, false, true);
    }
    
    public void OpenWithData(string title, string descStr, bool showBg, bool showTitle, bool showDesc, bool showLoadingBar)
    {
        Title.SetActive(showTitle);
        Descrioption.SetActive(showDesc);
        background.SetActive(showBg);
        loadingBar.SetActive(showLoadingBar);
        OpenWithData(title, descStr, null);
    }

    public void CloseThisPopup()
    {
        Cancel();
    }
}
