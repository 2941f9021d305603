/*
 * Manages one shared background and a set of popups: a loading panel, one- and two-button dialogs,
 * and classic and team game-over panels. Each show method enables the background, moves the chosen
 * panel to a stored on-screen height and moves the other panels far below. Visibility is therefore
 * tracked by position, except for the loading panel, which uses its active state. Button handlers
 * run the stored callback and hide everything, and the text getters choose between one-button and
 * two-button texts by checking whether the one-button panel is far away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupController : MonoBehaviour
{
    public Image background;
    public GameObject oneButtonPopup;
    public GameObject twoButtonPopup;
    public GameObject loadingPanel;
    public GameObject classicOverPopup;
    public GameObject teamOverPopup;
    public Text loadingPanelText;
    public Text oneContentText;
    public Text twoContentText;
    public Text oneTitleText;
    public Text twoTitleText;
    public Text oneCancelButtonText;
    public Text twoConfirmButtonText;
    public Text twoCancelButtonText;
    public ClassicOverRecordController classicOverRecord;
    public TeamOverRecordController teamOverRecord;

    /// <summary>
    /// Callbacks persist across shows: a show call with a null action keeps whatever callback an
    /// earlier call stored.
    /// </summary>
    private Action confirmCallback;
    private Action cancelCallback;
    /// <summary>
    /// The Y taken from oneButtonPopup at Start, used as the visible height for every panel.
    /// </summary>
    private float originalPoint;

    void Start()
    {
        originalPoint = oneButtonPopup.transform.position.y;
        // Runs after originalPoint is read, so all panels start off-screen even if they were
        // placed visibly in the scene.
        hidePopup();
    }

    void Update()
    {

    }

    public void showLoadingPanel(string text)
    {
        // The loading panel is shown with SetActive, while the other panels are moved by position.
        background.enabled = true;
        loadingPanel.SetActive(true);
        hideTransfrom(oneButtonPopup);
        hideTransfrom(twoButtonPopup);
        hideTransfrom(classicOverPopup);
        hideTransfrom(teamOverPopup);

        loadingPanelText.text = text;
    }

    public void showOneButtonPopup(string title, Action cancelAction)
    {
        background.enabled = true;
        loadingPanel.SetActive(false);
        showTransfrom(oneButtonPopup);
        hideTransfrom(twoButtonPopup);
        hideTransfrom(classicOverPopup);
        hideTransfrom(teamOverPopup);

        oneTitleText.text = title;
        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
    }

    public void showTwoButtonPopup(string title, Action cancelAction, Action confirmAction)
    {
        background.enabled = true;
        loadingPanel.SetActive(false);
        hideTransfrom(oneButtonPopup);
        showTransfrom(twoButtonPopup);
        hideTransfrom(classicOverPopup);
        hideTransfrom(teamOverPopup);

        twoTitleText.text = title;
        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
        if (confirmAction != null)
        {
            confirmCallback = confirmAction;
        }
    }

    public void showClassicOverPopup(Dictionary<string, GameData> mGameDict, int cRankNum, int cSizeNum, int cKillNum, Action cancelAction)
    {
        background.enabled = true;
        loadingPanel.SetActive(false);
        hideTransfrom(oneButtonPopup);
        hideTransfrom(twoButtonPopup);
        showTransfrom(classicOverPopup);
        hideTransfrom(teamOverPopup);

        classicOverRecord.rank.text = cRankNum.ToString();
        classicOverRecord.fweight.text = cSizeNum.ToString();
        classicOverRecord.fkill.text = cKillNum.ToString();
        // The beat percentage is derived by classicOverRecord from the size value.
        classicOverRecord.updateBeatPercentage(cSizeNum);

        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
    }

    public void showTeamOverPopup(Dictionary<string, GameData> mGameDict, Dictionary<string, string> colorDict, Action cancelAction)
    {
        background.enabled = true;
        loadingPanel.SetActive(false);
        hideTransfrom(oneButtonPopup);
        hideTransfrom(twoButtonPopup);
        hideTransfrom(classicOverPopup);
        showTransfrom(teamOverPopup);

        if (cancelAction != null)
        {
            cancelCallback = cancelAction;
        }
    }

    /// <summary>
    /// Returns the one-button text whenever that panel is on-screen, otherwise the two-button text,
    /// even when no popup is showing.
    /// </summary>
    public Text getContentText()
    {
        if (!isFarAway(oneButtonPopup))
        {
            return oneContentText;
        }
        return twoContentText;
    }

    /// <summary>
    /// Only the two-button popup has a confirm button.
    /// </summary>
    public Text getConfirmButtonText()
    {
        return twoConfirmButtonText;
    }

    public Text getCancelButtonText()
    {
        if (!isFarAway(oneButtonPopup))
        {
            return oneCancelButtonText;
        }
        return twoCancelButtonText;
    }

    /// <summary>
    /// Without a stored callback the popup stays open, but the click sound still plays.
    /// </summary>
    public void onConfirm()
    {
        if (confirmCallback != null)
        {
            confirmCallback();
            // Hiding runs after the callback, so a popup shown from inside the callback is hidden
            // again straight away.
            hidePopup();
        }
        AudioManager.instance.PlayClickButtonAudio();
    }

    public void onCancel()
    {
        if (cancelCallback != null)
        {
            cancelCallback();
            hidePopup();
        }
        AudioManager.instance.PlayClickButtonAudio();
    }

    public void hidePopup()
    {
        background.enabled = false;
        loadingPanel.SetActive(false);
        hideTransfrom(oneButtonPopup);
        hideTransfrom(twoButtonPopup);
        hideTransfrom(classicOverPopup);
        hideTransfrom(teamOverPopup);
    }

    /// <summary>
    /// Acts only when the loading panel is active and not moved off-screen, so a dialog and its
    /// background are left alone.
    /// </summary>
    public void hideLoadingPanel()
    {
        if (!isFarAway(loadingPanel) && loadingPanel.GetActive())
        {
            background.enabled = false;
            loadingPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Reports open whenever the background is enabled; every show method turns it on and hidePopup
    /// turns it off.
    /// </summary>
    public bool isActive()
    {
        return background.enabled;
    }

    void hideTransfrom(GameObject obj)
    {
        // Example: a panel at y 540 moves to y -10000.1, which isFarAway counts as hidden because
        // it is at or below -10000; x and z are kept.
        obj.transform.position = new Vector3(obj.transform.position.x, -10000.1f, obj.transform.position.z);
    }

    void showTransfrom(GameObject obj)
    {
        obj.transform.position = new Vector3(obj.transform.position.x, originalPoint, obj.transform.position.z);
    }

    bool isFarAway(GameObject obj)
    {
        return obj.transform.position.y <= -10000f;
    }
}
