using System;
using UnityEngine;
using cn.sharesdk.unity3d;

/// <summary>
/// Opens the game's popups. Each opening instantiates the popup's prefab under this object, which
/// lives across scenes, and sets it up through the popup's own methods. NetworkManagerCreator makes
/// one manager per theme; the newest one is Instance.
/// </summary>
public class PopupsManager : MonoBehaviour
{
    public static PopupsManager Instance { get; set; }

    // Prefabs, filled by whoever builds this manager's prefab.
    public AlertPopup oneAlertPopup;
    public AlertPopup alertPopup;
    public AlertTitlePopup oneAlertTitlePopup;
    public AlertBtnTxtPopup alertBtnTxtPopup;
    public LoadingPopup loadingPopup;
    public DisNetworkPopup disNetworkPopup;
    public RegionPopup regionPopup;
    public GuideVideoPopup guideVideoPopup;
    public LanguagePopup languagePopup;
    public BoardPopup boardPopup;
    public GameOverDoubleCoinsPopup gameOverDoubleCoinsPopup;
    public PurchasePopup purchasePopup;
    public PurchaseTilePopup purchaseTilePopup;
    public PurchaseSyrupPopup purchaseSyrupPopup;
    public PurchaseCrownPopup purchaseCrownPopup;
    public BuySuccessPopup buySuccessPopup;
    public SettingPopup settingPopup;
    public InputGameCodePopup inputGameCodePopup;
    public MainlandLoginPopup mainlandLoginPopup;
    public YourNamePopup yourNamePopup;
#if UNITY_IOS || UNITY_TVOS
    public RecordPopup recordPopup;
#endif

    /// <summary>
    /// The loading popup that OpenLoadingPopup shows and CloseLoadingPopup closes.
    /// </summary>
    private LoadingPopup mLoadingPopup;

    void Awake()
    {
        Instance = this;
    }

    private T Create<T>(T prefab) where T : Popup
    {
        return Instantiate(prefab, transform);
    }

    public void OpenOneAlertPopup(string title, string msg, Action confirmAction = null)
    {
        Create(oneAlertPopup).OpenWithData(title, msg, confirmAction);
    }

    public void OpenNewCanvasOneAlertPopup(string title, string msg, Action confirmAction)
    {
        Create(oneAlertPopup).OpenInCanvasWithData(title, msg, confirmAction);
    }

    public void OpenOneAlertTitlePopup(string title, Action confirmAction)
    {
        Create(oneAlertTitlePopup).OpenWithData(title, confirmAction);
    }

    public void OpenAlertTitlePopup(string title)
    {
        OpenOneAlertTitlePopup(title, null);
    }

    public void OpenAlertPopup(string title, string msg, Action cancelAction, Action confirmAction)
    {
        Create(alertPopup).OpenWithData(title, msg, cancelAction, confirmAction);
    }

    public void OpenAlertBtnTextPopup(string title, string info, string yes, string no, Action cancelAction, Action confirmAction)
    {
        Create(alertBtnTxtPopup).OpenWithData(title, info, yes, no, cancelAction, confirmAction);
    }

    /// <summary>
    /// Reuses the loading popup that is already open, so one CloseLoadingPopup closes it.
    /// </summary>
    public void OpenLoadingPopup(string msg)
    {
        if (mLoadingPopup == null)
        {
            mLoadingPopup = Create(loadingPopup);
        }
        mLoadingPopup.OpenWithData(string.Empty, msg);
    }

    public void CloseLoadingPopup()
    {
        if (mLoadingPopup != null)
        {
            mLoadingPopup.CloseThisPopup();
            mLoadingPopup = null;
        }
    }

    /// <summary>
    /// A loading popup of the caller's own, which the caller closes.
    /// </summary>
    public LoadingPopup OpenNewLoadingPopup(string msg)
    {
        LoadingPopup popup = Create(loadingPopup);
        popup.OpenWithData(string.Empty, msg);
        return popup;
    }

    public LoadingPopup OpenNewLoadingPopup(string title, string msg, bool showBg, bool showTitle, bool showDesc, bool showLoadingBar)
    {
        LoadingPopup popup = Create(loadingPopup);
        popup.OpenWithData(title, msg, showBg, showTitle, showDesc, showLoadingBar);
        return popup;
    }

    /// <summary>
    /// The action runs when the popup is closed by either button.
    /// </summary>
    public void OpenDisNetworkPopup(Action closeAction)
    {
        Create(disNetworkPopup).OpenWithActions(closeAction, closeAction);
    }

    public void OpenRegionPopup(Action confirmAction = null, bool hideClose = false)
    {
        Create(regionPopup).Open(confirmAction, hideClose);
    }

    /// <summary>
    /// Without arguments all five guide videos play.
    /// </summary>
    public void OpenGuideVideoPopup(Action cancelAction = null, Action finishedAction = null, int start = 0, int end = 5)
    {
        Create(guideVideoPopup).onOpen(cancelAction, finishedAction, start, end);
    }

    public void OpenLanguagePopup()
    {
        Create(languagePopup).Open();
    }

    public void OpenBoardPopup(string title, string subTitle, string content)
    {
        Create(boardPopup).OpenWithData(title, subTitle, content);
    }

    public void OpenBoardPopup(string title, string subTitle, string imageUrl, BoardEntry entry)
    {
        Create(boardPopup).OpenWithData(title, subTitle, imageUrl, entry);
    }

    public void OpenGameOverDoubleCoinsPopup(Action onAds, Action onClose)
    {
        Create(gameOverDoubleCoinsPopup).OpenWithCallBack(onAds, onClose);
    }

    public void OpenPurchasePopup(string skinId, string skillId, Action cancelAction, Action<string> purchasedAction)
    {
        Create(purchasePopup).OpenWithData(skinId, skillId, cancelAction, purchasedAction);
    }

    public void OpenPurchaseTilePopup(string tileId, string skillId, Action cancelAction, Action<string> purchasedAction)
    {
        Create(purchaseTilePopup).OpenWithData(tileId, skillId, cancelAction, purchasedAction);
    }

    public void OpenPurchaseSyrupPopup(string syrupId, Action cancelAction, Action<string> purchasedAction, Action<int> purchasedNumAction)
    {
        // The popup reads the item from the scene's store, which fills its lists only when opened.
        Store.StoreSkinController.Instance.loadItems();
        Create(purchaseSyrupPopup).OpenWithData(syrupId, cancelAction, purchasedAction, purchasedNumAction);
    }

    public PurchaseCrownPopup OpenPurchaseCrownPopup(string itemId, Action cancelAction, Action<bool> purchasedAction)
    {
        return OpenPurchaseCrownPopup(itemId, cancelAction, purchasedAction, null, null);
    }

    public PurchaseCrownPopup OpenPurchaseCrownPopup(string itemId, Action cancelAction, Action<bool> purchasedAction, Action<string> returnIdAction, Action<int> setCurrentNumAction)
    {
        PurchaseCrownPopup popup = Create(purchaseCrownPopup);
        popup.OpenWithData(itemId, cancelAction, purchasedAction, returnIdAction, setCurrentNumAction);
        return popup;
    }

    public void OpenBuySuccessPopup(string id, string imageStr)
    {
        OpenBuySuccessPopup(id, imageStr, string.Empty);
    }

    public void OpenBuySuccessPopup(string id, string imageStr, string count)
    {
        Create(buySuccessPopup).OpenWithData(id, imageStr, count);
    }

    public void OpenBuySuccessPopup(string id, string imageStr, string imageStr1, string count)
    {
        Create(buySuccessPopup).OpenWithData(id, imageStr, imageStr1, count);
    }

    public void OpenBuySuccessPopup(string id, string imageStr, string count, Vector3 moveTo, Vector3 scaleTo, Action callBack, Action<UIType> callBack1, UIType type)
    {
        Create(buySuccessPopup).OpenWithAnimation(id, imageStr, count, moveTo, scaleTo, callBack, callBack1, type);
    }

    /// <summary>
    /// The settings button of the menu.
    /// </summary>
    public void OpenSettingPopup()
    {
        Create(settingPopup).Open();
    }

    /// <summary>
    /// The friends-room button of the menu: join a room by its code, or create one.
    /// </summary>
    public void OpenInputGameCodePopup()
    {
        Create(inputGameCodePopup).ConfirmOpen(code => CartoonMenuController.instance.EnterRoom(null),
            code => CartoonMenuController.instance.EnterRoom(code), null);
    }

    /// <summary>
    /// The China login button of the menu: WeChat or QQ.
    /// </summary>
    public void OpenMainlandLoginPopup()
    {
        Create(mainlandLoginPopup).OpenWithLoginAction(() => CartoonMenuController.instance.Login3rd(PlatformType.QQ),
            () => CartoonMenuController.instance.Login3rd(PlatformType.WeChat));
    }

    public void OpenYourNamePopup(Action<string, string> confirmAction)
    {
        Create(yourNamePopup).YNOpen(confirmAction);
    }

#if UNITY_IOS || UNITY_TVOS
    public void OpenReplayDialog()
    {
        Create(recordPopup).Open(false, false, null, null, null, null);
    }

    /// <summary>
    /// Shows the loading popup while the broadcast is requested; SettingPopup closes it.
    /// </summary>
    public void OpenRequestBroadcast(bool showLoading)
    {
        if (showLoading)
        {
            OpenLoadingPopup(string.Empty);
        }
    }
#endif
}
