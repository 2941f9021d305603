using UnityEngine;
using UnityEngine.UI;
using System;
using com.talrevex.mekuru;

public class SettingPopup : CustomPopup
{
    // Sound/Music toggle
    public Button SoundT;
    public Button MusicT;
    public Button SoundTCheck;
    public Button MusicTCheck;

    public Button LangBtn;
    public Button MainBtn;
	public Button RegionBtn;
    public Button GuideBtn;
    public Button RestoreBtn;
    public Button ReplayKitBtn; //播放repay按鈕

    public static string PREFS_SOUND_KEY = "uSoundEnable";
    public static string PREFS_BGM_KEY = "uBgmEnable";

	// User ID
	public Text UserId;

	// Server
	public Text serverText;
	public Image serverImg;
    private bool isRequestingBroadcast = false;

    // In order to prevent from toggling mute when Start() is called.
    // It's parsing "uSoundEnable" and sets corresponding positions at first.
    // soundToggle & musicToggle check it.
    private bool initializing = true;


    private void Awake()
    {
        if (ChinaPublish.IsChinaPublish)
        {
            LangBtn.gameObject.SetActive(false);
            RegionBtn.gameObject.SetActive(false);
            GuideBtn.gameObject.SetActive(false);
            RestoreBtn.gameObject.SetActive(false);
        }
        ReplayKitBtn.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        SoundT.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);
        MusicT.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);
        SoundTCheck.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);
        MusicTCheck.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);
        LangBtn.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);
        MainBtn.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(5);

        setMusicToggle(System.Convert.ToBoolean(PlayerPrefs.GetInt(PREFS_BGM_KEY, 1)));
        setSoundToggle(System.Convert.ToBoolean(PlayerPrefs.GetInt(PREFS_SOUND_KEY, 1)));

        initializing = false;

        string uid = "ID: ";
        if (ChinaPublish.IsChinaPublish)
        {
            uid = "标识号: ";
        }
        UserId.text = uid + UserDao.Instance.UserId;

		if (GameUtils.UserRegion == GameUtils.UserRegionEnum.IPV6) {
			RegionBtn.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(0);
			RegionBtn.enabled = false;
			Color c;
			ColorUtility.TryParseHtmlString("#9f9f9f", out c);
			RegionBtn.image.color = c;
			serverText.color = c;
			serverImg.color = c;
			RegionBtn.gameObject.SetActive (false);
		}
    }

    void Update()
    {

    }

    public void onLangClick()
    {
        Close();
        PopupsManager.Instance.OpenLanguagePopup();
    }

    private void setMusicToggle(bool isOn)
    {
        MusicT.gameObject.SetActive(!isOn);
        MusicTCheck.gameObject.SetActive(isOn);
    }

    private void setSoundToggle(bool isOn)
    {
        SoundT.gameObject.SetActive(!isOn);
        SoundTCheck.gameObject.SetActive(isOn);
    }

    private bool getMusicToggle()
    {
        // If GameObject is active, current toggle position is "Right"
        return !MusicT.gameObject.GetActive();
    }

    private bool getSoundToggle()
    {
        // If GameObject is active, current toggle position is "Right"
        return !SoundT.gameObject.GetActive();
    }

    public void soundToggle()
    {
        if (initializing)
        {
            return;
        }

        if (getSoundToggle() == false)
        {
            AudioManager.instance.PlaySound();
        }
        else
        {
            AudioManager.instance.StopSound();
        }

        setSoundToggle(!getSoundToggle());
        PlayerPrefs.SetInt(PREFS_SOUND_KEY, System.Convert.ToInt16(getSoundToggle()));
    }

    public void musicToggle()
    {
        if (initializing)
        {
            return;
        }

        bool prevBgmVal = getMusicToggle();
        setMusicToggle(!prevBgmVal);
        PlayerPrefs.SetInt(PREFS_BGM_KEY, Convert.ToInt32(!prevBgmVal));
        if (prevBgmVal == false)
        {
            AudioManager.instance.PlayMusic();
        }
        else
        {
            AudioManager.instance.StopMusic();
        }
    }

    public void onSendMailFeedBack()
    {
        string subject = WWW.EscapeURL("Mail to: Team Jumpball.io").Replace("+", "%20");
        string body = WWW.EscapeURL ("\n\n-------\n" +
            "ID: " + UserDao.Instance.UserId + "\n" +
            "Device: " + SystemInfo.deviceModel + "\n" +
            "OS: " + SystemInfo.operatingSystem).Replace("+", "%20");
        string mailto = "mailto:feedback@support.example" + "?subject=" + subject + "&body=" + body;
        Debug.Log(mailto);
        Application.OpenURL(mailto);
    }

    public void ReplayBtDidClicked()
    {
#if UNITY_IOS || UNITY_TVOS  
        if (BroadcastAvaiable())
        {
            PopupsManager.Instance.OpenReplayDialog();
        }
        else
        {
            PopupsManager.Instance.OpenRequestBroadcast(true);
        }
#endif
    }

    public void onOpenRegionPopup()
    {
        Close();
       PopupsManager.Instance.OpenRegionPopup();
    }

    public void onOpenVideoGuidePopup()
    {
        Close();
        PopupsManager.Instance.OpenGuideVideoPopup();
    }

    public void restoreInPurchase()
    {
        CartoonMenuController.isRestoring = true;
        PopupsManager.Instance.OpenLoadingPopup(string.Empty);
        IAPButtonStoreManager.Instance.RestoreIAP(restoreRes);
    }

    void restoreRes(bool res)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        CartoonMenuController.isRestoring = false;
        if (res)
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^RESTORE_SUCCESS"), null);
        }
    }

    #region iOS Broadcast Callback
    private void StartBroadcastCallback()
    {
    }

    private bool BroadcastAvaiable()
    {
#if UNITY_IOS || UNITY_TVOS
        return BroadcastManager.Instance.broadcastAvaiable();
#else
        return false;
#endif
    }
    
    private void StopBroadcastCallback()
    {

    }

    private void StartRecordCallback()
    {

    }

    private void StopRecordCallback()
    {

    }

    private void CleanRequestBroadcastPop()
    {
        if (isRequestingBroadcast)
        {
            PopupsManager.Instance.CloseLoadingPopup();
        }
    }
    #endregion
}
