/*
 * A region-selection popup: a chosen server state is saved to PlayerPrefs, mapped to a user
 * region, passed on to the network manager and reported as an event. SwitchState applies a choice
 * and then confirms the popup, which runs the confirm action given to Open. When the global config
 * disables the China region, Start hides the first button and moves each later button into the
 * slot of the one before it.
 */
using System;
using System.Collections.Generic;
using com.talrevex.mekuru;
using Honeti;
using UnityEngine;
using UnityEngine.UI;


public class RegionPopup : CustomPopup{
    public GameObject CloseBtn;
    public Button[] mBtns;
    private Vector3[] mBtnsOriPos;

    public void Open(Action confirmAction, bool hideClose)
    {
        if (hideClose && CloseBtn != null)
            CloseBtn.SetActive(false);
        OpenWithAction(confirmAction);
    }

    /// <summary>
    /// Static, so it can run without the popup. State 0 maps to China; 2 maps to the
    /// outside-mainland region for Chinese system languages and to Global otherwise; any other
    /// value maps to Global.
    /// </summary>
    public static void ChoseRegion(int serverState)
    {
        PlayerPrefs.SetInt("SERVER_SELECTION_STATE", serverState);
        PlayerPrefs.SetInt("uServerAddressSet", 1);
        if (serverState == 0)
        {
            GameUtils.UserRegion = GameUtils.UserRegionEnum.China;
        }
        else if (serverState == 2)
        {
            if (Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified)
                GameUtils.UserRegion = GameUtils.UserRegionEnum.GreaterChinaOutsideMainland;
            else
                GameUtils.UserRegion = GameUtils.UserRegionEnum.Global;
        }
        else
        {
            GameUtils.UserRegion = GameUtils.UserRegionEnum.Global;
        }

        // The network manager is notified only after the prefs and region have been updated.
        NetworkManagerCreator.Instance.OnChangePopupsManager();

        // log for user region info
        Dictionary<string, object> paraObject = EventRepotController.getUnRelateGameReportDicBase();
        // The raw server state, not the mapped region, is reported under key R.
        paraObject["R"] = serverState;
        DortevoReport.Send(EventTag.REGION_CHOOSE, paraObject);
    }

    public void SwitchState(int serverState)
    {
        ChoseRegion(serverState);
        Confirm();
    }

    // Use this for initialization
    void Start()
    {
        // With China enabled, buttons keep their scene layout and mBtnsOriPos stays null.
        bool enableChina= GlobalConfigManager.sEnableChinaRegion;
        if (enableChina)
            return;

        // Positions are all captured before any button moves, because each button takes its
        // predecessor's old spot. With three buttons, button 0 hides, button 1 moves to button 0's
        // spot and button 2 moves to button 1's.
        mBtnsOriPos = new Vector3[mBtns.Length];
        for (int i=0; i<mBtns.Length; i++)
        {
            mBtnsOriPos[i] = mBtns[i].transform.localPosition;
        }

        for (int i = 0; i < mBtns.Length; i++)
        {
            mBtns[i].gameObject.SetActive(i != 0);
            if (i > 0)
            {
                mBtns[i].transform.localPosition = mBtnsOriPos[i - 1];
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
