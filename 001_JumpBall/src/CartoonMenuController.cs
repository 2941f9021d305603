using UnityEngine;
using UnityEngine.UI;
using cn.sharesdk.unity3d;
using SocialPlugin.ShareSDK;

/// <summary>
/// Controller of the main menu scene "CartoonMenu". Its statics carry the choices for the next
/// match across the scene change.
/// </summary>
public class CartoonMenuController : MonoBehaviour
{
    public enum MODE
    {
        ENDLESS,
        RUSH
    }

    public static CartoonMenuController instance;

    public static string sName;
    public static string sRoomName;
    /// <summary>
    /// The next match goes through a friends room: joined by its code when sEnterNamedRoom is set,
    /// newly created when sCreateNamedRoom is set.
    /// </summary>
    public static bool sEnterCreateRoom = false;
    public static bool sEnterNamedRoom = false;
    public static bool sCreateNamedRoom = false;
    public static bool sARMode = false;
    /// <summary>
    /// The next match is played offline against AI bots.
    /// </summary>
    public static bool sCreateAI = false;
    public static bool isDebugEnable = false;
    /// <summary>
    /// Set while purchases are being restored.
    /// </summary>
    public static bool isRestoring = false;

    public static string PREFS_MYC_SKIN_KEY = "uMycSkin";
    public static string PREFS_MYC_TILE_KEY = "uMycTile";

    public Canvas canvas;
    public CanvasBeginnersGuide mCanvasBeginnersGuide;
    public My2DModelController modelController;
    public Button vsBotBtn;
    public GameObject Crown;
    public ShareSDK mShareSDK;
    /// <summary>
    /// The store canvas, carrying StoreSkinController.
    /// </summary>
    public GameObject SkinObj;
    public Text mCoinText;
    public Text mGemText;
    public GameObject mFBLoginBtn;

    /// <summary>
    /// Set by the first Update, once the scene is running.
    /// </summary>
    public bool isFirstUpdateCalled = false;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        sName = UserManager.Instance.getLocalInputName();
        if (string.IsNullOrEmpty(sName))
        {
            sName = UserDao.Instance.UserName;
        }
        // Back from the first (guide) game: the beginner flow moves on to its newbie chest.
        if (UserManager.Instance.backFromFirstGame)
        {
            UserManager.Instance.backFromFirstGame = false;
            UserManager.Instance.PushBeginnersToNextPhase();
        }
        updateMyCoins();
    }

    void Update()
    {
        isFirstUpdateCalled = true;
    }

    /// <summary>
    /// Starts a match through NetworkManager's FSM, from its state "InitialEndless": it connects
    /// (offline when sCreateAI is set), loads the scene "Arvin" and hands over to GameController.
    /// The menu moves out meanwhile.
    /// </summary>
    public void HeroDidPick(GameMode mode)
    {
        NetworkManager nm = NetworkManager.Instance;
        nm.GameMode = MODE.ENDLESS;
        nm.isARMode = sARMode;
        // An AR room found nearby by LocalMultiPlayPair is joined online.
        nm.isLocalMultiPlay = sARMode && LocalMultiPlayPair.Instance != null && LocalMultiPlayPair.Instance.gameObject.activeInHierarchy;
        nm.fsmConnect.FsmVariables.GetFsmBool("OfflineMode").Value = sCreateAI && !nm.isLocalMultiPlay;
        // The room's "Mode" property, which the FSM gives the room it creates.
        nm.fsmMain.FsmVariables.GetFsmString("Mode").Value = mode == GameMode.Guide ? "guide" : sARMode ? "AR" : "endless";
        CartoonMenuCanvasUIController.instance.PlaySwitchSceneAnimation();
        nm.fsmMain.SetState("InitialEndless");
    }

    /// <summary>
    /// Play in the item picker that vsBotBtn opens (or the guide on vsBotBtn): a match against bots.
    /// </summary>
    public void OffLineUseItemCallBack()
    {
        sEnterCreateRoom = false;
        sEnterNamedRoom = false;
        sCreateNamedRoom = false;
        sARMode = false;
        sCreateAI = true;
        HeroDidPick(GameMode.Endless);
    }

    /// <summary>
    /// vsBotBtn: the item picker on its AI difficulty panel; its play button starts the match against bots.
    /// </summary>
    public void VsBotBtnDidClicked()
    {
        CanvasUseItemController.instance.Show(OffLineUseItemCallBack, true);
    }

    /// <summary>
    /// The AR panel (ARMenu), hidden until the AR button opens it.
    /// </summary>
    public ARMenu arMenu;

    /// <summary>
    /// The AR button: the next match is an AR one, nearby (LocalMultiPlayPair, online) or solo against bots;
    /// the AR panel checks the permissions first and hides the main menu while it is open.
    /// </summary>
    public void OpenARMenu()
    {
        sEnterCreateRoom = false;
        sEnterNamedRoom = false;
        sCreateNamedRoom = false;
        sARMode = true;
        sCreateAI = true;
        arMenu.gameObject.SetActive(true);
        arMenu.ToggleMainMenuUIElements(false);
    }

    /// <summary>
    /// A friends room: joins the room with this code, or creates one when the code is null.
    /// </summary>
    public void EnterRoom(string roomCode)
    {
        sEnterCreateRoom = true;
        sEnterNamedRoom = roomCode != null;
        sCreateNamedRoom = roomCode == null;
        sARMode = false;
        sCreateAI = false;
        if (roomCode != null)
        {
            sRoomName = roomCode.ToUpper();
            NetworkManager.Instance.fsmMain.FsmVariables.FindFsmString("Room Name").Value = sRoomName;
        }
        HeroDidPick(GameMode.Endless);
    }

    /// <summary>
    /// WeChat or QQ login: authorizes, fetches the profile, then links the account on the server.
    /// </summary>
    public void Login3rd(PlatformType type)
    {
        ShareSDKHelper helper = ShareSDKHelper.getInstance();
        mShareSDK.authHandler = (reqID, state, platform, result) => {
            if (state == ResponseState.Success)
                helper.parseShareSDKAuthResult(platform, result, p => mShareSDK.GetUserInfo(p));
        };
        mShareSDK.showUserHandler = (reqID, state, platform, result) => {
            if (state == ResponseState.Success)
                helper.parseShareSDKProfileResult(platform, result, ok => UserManager.Instance.Update3rdLogin(platform, helper.getLocalToken(platform), helper.getLocalUID(platform)));
        };
        mShareSDK.Authorize(type);
    }

    /// <summary>
    /// Shows the notices loaded at startup that are due.
    /// </summary>
    public void showBoard()
    {
        if (UserManager.Instance.boardData != null)
        {
            BoardDao.Instance.LoadBoards(UserManager.Instance.boardData);
        }
    }

    /// <summary>
    /// Stamps the notice as shown, in the hours BoardDao compares, and opens it.
    /// </summary>
    public void ShowBoard(BoardEntry entry)
    {
        PlayerPrefs.SetInt("board" + entry.publishTime, BoardDao.GetTimeStampHours());
        if (entry.type == BoardType.Image)
        {
            PopupsManager.Instance.OpenBoardPopup(entry.title, entry.subTitle, entry.imgUrl, entry);
        }
        else
        {
            PopupsManager.Instance.OpenBoardPopup(entry.title, entry.subTitle, entry.content);
        }
    }

    /// <summary>
    /// Starts the menu music, then applies the player's sound settings.
    /// </summary>
    public void playSound()
    {
        AudioManager.instance.switchBGM(0);
        setupSound();
    }

    /// <summary>
    /// Applies the sound and music settings, e.g. again after an ad stopped the music.
    /// </summary>
    public void setupSound()
    {
        if (PlayerPrefs.GetInt(SettingPopup.PREFS_BGM_KEY, 1) == 1)
            AudioManager.instance.PlayMusic();
        else
            AudioManager.instance.StopMusic();
        if (PlayerPrefs.GetInt(SettingPopup.PREFS_SOUND_KEY, 1) == 1)
            AudioManager.instance.PlaySound();
        else
            AudioManager.instance.StopSound();
    }

    public void openStore()
    {
        openStore(0);
    }

    /// <summary>
    /// Tabs: 0 skins, 1 tiles, 2 items, 3 crowns.
    /// </summary>
    public void openStore(int tab)
    {
        CartoonMenuCanvasUIController.instance.PlayMoveOutAnimation();
        CartoonMenuCanvasUIController.instance.SkinStorePlayMoveInAnimation();
        Store.StoreSkinController store = SkinObj.GetComponent<Store.StoreSkinController>();
        store.onOpen();
        store.onSwitchTab(tab);
    }

    public void updateMyCoins()
    {
        mCoinText.text = UserDao.Instance.MoneyInt.ToString();
        mGemText.text = UserDao.Instance.Gems.ToString();
    }

    /// <summary>
    /// The skin was saved under PREFS_MYC_SKIN_KEY; the menu's model shows it.
    /// </summary>
    public void setSkin(string skinId)
    {
        if (modelController != null)
        {
            modelController.updateUI();
        }
    }

    public void onFBLogin()
    {
        if (mFBLoginBtn != null)
        {
            mFBLoginBtn.SetActive(false);
        }
    }
}
