/*
 * Runs the game's startup load sequence and wraps its per-user REST calls. Start asks for the
 * global config. Its callback picks a regional RestApi.RestApi.Instance from the stored user id, a
 * saved server state, or the first of four pings to answer, and then fetches or creates the user;
 * that step in turn starts the skin-config and notice-board requests. Each finished step sets a
 * flag whose setter marks a LoadingManager key, and once all four flags are true the device info
 * is posted, and its reply completes the userManagerLoadingComplete key. The other request methods
 * pass the caller's callback through a parameter dictionary to a response handler that updates
 * UserDao first and then calls back, while beginner-guide phase and rate-prompt state live in
 * PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RestApi;
using Honeti;
using com.talrevex.mekuru;
using UnityEngine.UI;
using cn.sharesdk.unity3d;
using System;
using SocialPlugin.Facebook;
using SocialPlugin.ShareSDK;

public class UserManager : MonoBehaviour {

    #region delegate
    /// <summary>
    /// Callback types handed to the request methods below; each is stored in the request's
    /// parameter dictionary under "delegate" and invoked by the matching response handler with isOK
    /// and whatever values that handler extracted.
    /// </summary>
    public delegate void OnSelectRegionDelegate();
    public delegate void SelectRegionCompleteDelegate();
    public delegate void OnOfflinePlayDelegate(bool isOK, int gotCoins);
    public delegate void OnAdGameViewDelegate(bool isOK, int gotCoins);
    public delegate void OnViewSkinAdCompleteDelegate(bool isOK, string viewSkinId, int skinAdViewCount, bool isSkinOwned);   
    public delegate void OnBuySkinCompleteDelegate(bool isOK, string boughtSkinId);
    public delegate void OnUpdateUserNameComplete(bool isOK);
    public delegate void OnGetLastGameCoinComplete(bool isOK, int last_game_coins);
    public delegate void OnBuyTileComplete(bool isOK);
    public delegate void OnBuyItemComplete(bool isOK);
    public delegate void OnUseItemComplete(bool isOK);
    public delegate void OnViewLotteryAdComplete(bool isOK, DateTime coolDownTime);
    public delegate void OnBuyTreasureComplete(bool isOK, int addMoney, int addGem, DateTime coolDownTime, List<LotteryEntry> gotEntries);
    public delegate void OnIapBuyComplete(bool isOK, string transactionID);
    public event OnSelectRegionDelegate OnSelectRegionEvent;
    public event SelectRegionCompleteDelegate SelectRegionCompleteEvent;
    #endregion

    /// <summary>
    /// Assigned in Awake, so calls made through it in Start already reach this object; a second
    /// UserManager's Awake would replace it.
    /// </summary>
    public static UserManager Instance = null;

    /// <summary>
    /// Inspector switches read once in Start: skipBeginnersGuide marks the guide finished before
    /// the phase is loaded, and resetBeginnersGuide zeroes the phase after it is loaded.
    /// </summary>
    public bool resetBeginnersGuide = false;
    public bool backFromFirstGame = false;
    public bool skipBeginnersGuide = false;
    public bool shownAR = false;
    #region private field
    Text _coinText;
    /// <summary>
    /// Looks up the object tagged ui_coin on first use and keeps its Text; while no such object
    /// exists it searches again on every access and returns null.
    /// </summary>
    private Text coinText {
        get{
            if(null == _coinText) {
                var gobj = GameObject.FindWithTag("ui_coin");
                if(null != gobj){
                    _coinText = gobj.GetComponent<Text>();
                }
            }
            return _coinText;
        }
    }
    /// <summary>
    /// Counts finished init steps for the log line in OnInitRequestCompleted only; whether loading
    /// is done is decided by the four flags below, not by comparing this count with
    /// totalInitRequest.
    /// </summary>
    private int initRequest;
    private int totalInitRequest = 4;
    /// <summary>
    /// Highest beginner-guide phase still in progress; a phase above it counts as finished, and
    /// completePhase writes 3, the first such value.
    /// </summary>
    private int fianlPhase = 2;
    /// <summary>
    /// Backing fields of the four setter properties further down; assign through the properties so
    /// the LoadingManager keys get marked.
    /// </summary>
    private bool _isLoadCompleteGlobalConfig;
    private bool _isLoadCompleteCreateOrPullUserInfo;
    private bool _isLoadCompleteSkinConfig;
    private bool _isLoadCompleteBoardInfo;

    /// <summary>
    /// isGetIpOK lets only the first ping handler through the lock pick the region, and
    /// failedPingCount lets the last of four failures still pick one. The lock object is static, so
    /// every instance shares it.
    /// </summary>
    private bool isGetIpOK = false;
    private int failedPingCount = 0;
    static object pingSyncLock = new object();

    private GameObject networkFailInfoObject = null;

    /// <summary>
    /// Last notice-board response, read through boardData; it stays null if the board request fails
    /// before any success.
    /// </summary>
    private JsonData _boardData;

    public bool userManagerRequestCompleted = false;
    #endregion
    #region third party login
    /// <summary>
    /// Arguments of the last link requests, kept so the conflict popup's retry action can resend
    /// them with force set.
    /// </summary>
    private PlatformType _last_platform;
    private string _last_token;
    private string _last_uid;
    private string _last_fb_token;
    private string _last_fbid;
    /// <summary>
    /// Static results of the last third-party and Facebook link replies; the name and avatar
    /// uploads only run while these are true.
    /// </summary>
    public static bool isUpdate3rdPartyLogin = false;
    public static bool isUpdateFBSuccess = false;
    #endregion

    /// <summary>
    /// PlayerPrefs keys for the locally saved nickname and user id.
    /// </summary>
    private static string PREFS_UNAME_KEY = "uName";
    private static string PREFS_UID_KEY = "uUID";

    /// <summary>
    /// Current beginner-guide phase in memory, mirrored to the BeginnersGuidePhase pref by
    /// syncPhase and resetPhase.
    /// </summary>
    int phase;

    /// <summary>
    /// canShowRate is the pref- and config-based permission set in initCanShowRate, showRate is
    /// raised by game results or chest rewards, and both plus a finished guide are needed before
    /// the prompt opens.
    /// </summary>
    public bool canShowRate = false;
    public bool showRate = false;
    public bool askingForRate = false;
    /// <summary>
    /// Prompt variant, 1 or 2, picked in askForRate and sent with every rate event so replies can
    /// be matched to the text shown.
    /// </summary>
    int ABTest;

    /// <summary>
    /// ToString of these members gives "money" or "gems", which is sent as buy_method in purchase
    /// bodies.
    /// </summary>
    public enum BuyMethod
    {
        money = 0,
        gems = 1
    }

    void Awake()
    {
        Instance = this;

        // Every key registered here under the conf group is completed later by a matching
        // LoadingComplete call: the four flag setters, LoadComplete, and either the board image
        // cache or the board failure path. UserDao and LoadingManager must already have instances
        // when this runs.
        UserDao.Instance.updateCoinEvent += OnCoinUpdate;
        LoadingManager.Instance.LoadingRegister("conf", "isLoadCompleteGlobalConfig");
        LoadingManager.Instance.LoadingRegister("conf", "isLoadCompleteCreateOrPullUserInfo");
        LoadingManager.Instance.LoadingRegister("conf", "isLoadCompleteSkinConfig");
        LoadingManager.Instance.LoadingRegister("conf", "isLoadCompleteBoardInfo");
        LoadingManager.Instance.LoadingRegister("conf", "userManagerLoadingComplete");
        LoadingManager.Instance.LoadingRegister("conf", "loadBoardCache");
    }
    /// <summary>
    /// Writes the new coin count to the ui_coin label when one is in the scene; otherwise the
    /// update is dropped.
    /// </summary>
    void OnCoinUpdate(int coin)
    {
        if (null != coinText)
        {
            coinText.text = Convert.ToString(coin);
        }
    }
	// Use this for initialization
	void Start () {

        // completePhase writes phase 3 to prefs before initPhase reads it below, so the guide
        // loads as finished.
        if (skipBeginnersGuide) {
            Instance.completePhase();
        }

        if (null != LoadingManager.Instance)
        {
        }
        // Clearing the flags through their setters marks no LoadingManager key, because the
        // setters act only on true.
        initRequest = 0;
        isLoadCompleteGlobalConfig = false;
        isLoadCompleteCreateOrPullUserInfo = false;
        isLoadCompleteSkinConfig = false;
        isLoadCompleteBoardInfo = false;

        // LoadConfigComplete is the entry to the rest of the chain: region choice, user fetch or
        // creation, then skins and board.
        GlobalConfigManager.Instance.GlobalConfigInit(LoadConfigComplete);

        // China builds mark the guide finished and set uServerAddressSet to 1, which makes
        // SelectRegion take the updateServerAddBtn path instead of checking the user region.
        if (ChinaPublish.IsChinaPublish)
        {
            Instance.completePhase();
            PlayerPrefs.SetInt("uServerAddressSet", 1);
            PlayerPrefs.SetInt("SERVER_SELECTION_STATE", 0);
        }

        // initPhase sits between the two guide switches because the skip branch writes the pref it
        // reads and the reset branch overwrites the phase it loaded.
        initPhase();
        if (resetBeginnersGuide) {
            Instance.resetPhase();
        }
        initCanShowRate();
    }

    /// <summary>
    /// Completes the userManagerLoadingComplete key; UpdateUserInfoDelegate calls this whatever the
    /// reply.
    /// </summary>
    void LoadComplete()
    {
        LoadingManagerFill.Instance.UpdateLoadingDescKey("LOAD_DOWNLOAD");
        LoadingManager.Instance.LoadingComplete("conf", "userManagerLoadingComplete");
    }

    void SelectRegionComplete() {
        if (null != this.SelectRegionCompleteEvent) {
            this.SelectRegionCompleteEvent();
        }
    }

    /// <summary>
    /// Sets RestApi.RestApi.Instance and then starts the user request. With a stored token and user
    /// id the region comes from the id; otherwise a saved NetworkManager.serverState picks it, and
    /// with any other server state four pings race and their handlers decide.
    /// </summary>
    public void JudgeRegion(){
        if (UserDao.Instance.JWTToken != String.Empty && UserDao.Instance.UserId != null) {
            // UserId must be a decimal string that Convert.ToUInt64 accepts. The region is (id -
            // 10000) mod 16: id 10017 gives 17 % 16 = 1, Singapore; id 10035 gives 35 % 16 = 3,
            // Beijing. Remainders 4 to 15 log an error and fall back to Oregon.
            ulong a = Convert.ToUInt64(UserDao.Instance.UserId);
            ulong sl = (a - 10000ul) % 16;
            if(sl == 0){
                RestApi.RestApi.Instance = RestApi.RestApi.OregonInstance;
            } else if (sl == 1) {
                RestApi.RestApi.Instance = RestApi.RestApi.SingaporeInstance;
            } else if (sl == 2) {
                RestApi.RestApi.Instance = RestApi.RestApi.IrelandInstance;
            } else if (sl == 3) {
                RestApi.RestApi.Instance = RestApi.RestApi.BeijingInstance;
            } else {
                Debug.LogError("UserId is in not valid region");
                RestApi.RestApi.Instance = RestApi.RestApi.OregonInstance;
            }
            InitApi();
        } else if (NetworkManager.Instance.serverState == 0) {
            RestApi.RestApi.Instance = RestApi.RestApi.BeijingInstance;
            InitApi();
        } else if (NetworkManager.Instance.serverState == 2) {
            RestApi.RestApi.Instance = RestApi.RestApi.SingaporeInstance;
            InitApi();
        } else if (NetworkManager.Instance.serverState == 3) {
            RestApi.RestApi.Instance = RestApi.RestApi.OregonInstance;
            InitApi();
        } else if (NetworkManager.Instance.serverState == 4) {
            RestApi.RestApi.Instance = RestApi.RestApi.IrelandInstance;
            InitApi();
        }else {
            GetSingaporePing();
            GetOregonPing();
            GetIrelandPing();
            GetBeijingPing();
        }
    }

    /// <summary>
    /// Each of these four setters marks its LoadingManager key on every assignment of true, so
    /// setting one true twice repeats that call.
    /// </summary>
    private bool isLoadCompleteGlobalConfig {
        get { return _isLoadCompleteGlobalConfig; }
        set { 
            if (value) {
                LoadingManager.Instance.LoadingComplete("conf", "isLoadCompleteGlobalConfig");
            }
            _isLoadCompleteGlobalConfig = value; 
        }
    }
    /// <summary>
    /// Skins and board are requested only after the user step, so their requests go to the region
    /// already chosen.
    /// </summary>
    void InitAfterCreateOrGetUserInfo() {
        GetSkinConfig();
        StartCoroutine(GetBoardInfo());
    }
    /// <summary>
    /// This setter also starts the skin and board requests, before the backing field is written; a
    /// second true assignment would send them again.
    /// </summary>
    private bool isLoadCompleteCreateOrPullUserInfo {
        get { return _isLoadCompleteCreateOrPullUserInfo; }
        set {
            if (value) {
                LoadingManager.Instance.LoadingComplete("conf", "isLoadCompleteCreateOrPullUserInfo");
                InitAfterCreateOrGetUserInfo();
            }
            _isLoadCompleteCreateOrPullUserInfo = value;
        }
    }
    private bool isLoadCompleteSkinConfig {
        get { return _isLoadCompleteSkinConfig; }
        set {
            if (value) {
                LoadingManager.Instance.LoadingComplete("conf", "isLoadCompleteSkinConfig");
            }
            _isLoadCompleteSkinConfig = value;
        }
    }
    private bool isLoadCompleteBoardInfo {
        get { return _isLoadCompleteBoardInfo; }
        set {
            if (value) {
                LoadingManager.Instance.LoadingComplete("conf", "isLoadCompleteBoardInfo");
            }
            _isLoadCompleteBoardInfo = value;
        }
    }

    /// <summary>
    /// Entry point once RestApi.RestApi.Instance has been set by JudgeRegion or a ping handler.
    /// </summary>
    public void InitApi(){
        CreateOrPullUserInfo();
    }

    /// <summary>
    /// Each ping goes straight to a fixed regional instance, not through RestApi.RestApi.Instance,
    /// since no region has been chosen yet.
    /// </summary>
    void GetSingaporePing(){
        RestApi.RestApi.SingaporeInstance.Request(BestHTTP.HTTPMethods.Get,
            "/ping",
            true,
            String.Empty,
            OnReceiveSingaporeIp
            );
    }
    void GetOregonPing() {
        RestApi.RestApi.OregonInstance.Request(BestHTTP.HTTPMethods.Get,
            "/ping",
            true,
            String.Empty,
            OnReceiveOregonIp
            );
    }
    void GetIrelandPing() {
		RestApi.RestApi.IrelandInstance.Request(BestHTTP.HTTPMethods.Get,
            "/ping",
            true,
			String.Empty,
			OnReceiveIrelandIp
		);
    }
    void GetBeijingPing() {
        RestApi.RestApi.BeijingInstance.Request(BestHTTP.HTTPMethods.Get,
            "/ping",
            true,
            String.Empty,
            OnReceiveBeijingIp
        );
    }

    /// <summary>
    /// Only a reply with isOK true is taken as a win, so a failed ping cannot select its region,
    /// unless all four pings failed: then the last one still starts the user request.
    /// </summary>
    void OnReceiveSingaporeIp(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        // Failures count up outside the lock. For example Ireland fails (count 1), Oregon succeeds
        // and wins, then Singapore and Beijing fail (counts 2 and 3) and return here without
        // touching the region.
        if (!isOK && ++failedPingCount < 4)
        {
            return;
        }
        lock (pingSyncLock)
        {
            // Once one region has won, later replies, whether successes or the fourth failure,
            // return here, so InitApi runs once.
            if (isGetIpOK)
            {
                return;
            }
            isGetIpOK = true;
            RestApi.RestApi.Instance = RestApi.RestApi.SingaporeInstance;
            Debug.Log("RestAPI use singapore");

            InitApi();
        }
    }

    /// <summary>
    /// Same race as the Singapore handler; it differs only in the instance it selects and the log
    /// text.
    /// </summary>
    void OnReceiveOregonIp(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (!isOK && ++failedPingCount < 4)
        {
            return;
        }
        lock (pingSyncLock)
        {
            if (isGetIpOK)
            {
                return;
            }
            isGetIpOK = true;
        	RestApi.RestApi.Instance = RestApi.RestApi.OregonInstance;
        	Debug.Log("RestAPI use oregon");

            InitApi();
        }
    }

	void OnReceiveIrelandIp(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
	{
        if (!isOK && ++failedPingCount < 4)
        {
            return;
        }
        lock (pingSyncLock)
        {
            if (isGetIpOK)
            {
                return;
            }
            isGetIpOK = true;
        	RestApi.RestApi.Instance = RestApi.RestApi.IrelandInstance;
        	Debug.Log("RestAPI use ireland");

            InitApi();
        }
	}

    /// <summary>
    /// The four handlers share failedPingCount and isGetIpOK, so which region wins depends on the
    /// order the replies arrive, not on the order JudgeRegion sent them.
    /// </summary>
    void OnReceiveBeijingIp(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (!isOK && ++failedPingCount < 4)
        {
            return;
        }
        lock (pingSyncLock)
        {
            if (isGetIpOK)
            {
                return;
            }
            isGetIpOK = true;
            RestApi.RestApi.Instance = RestApi.RestApi.BeijingInstance;
            Debug.Log("RestAPI use beijing");

            InitApi();
        }
    }

    void NetworkFailInfo() {
        if (isLoadCompleteBoardInfo
            && isLoadCompleteSkinConfig
            && isLoadCompleteGlobalConfig 
            && !isLoadCompleteCreateOrPullUserInfo) {
        }
    }

    /// <summary>
    /// Runs once global config is loaded: marks and counts that step, then SelectRegion moves on to
    /// the server choice that every later request depends on.
    /// </summary>
    void LoadConfigComplete(){
        Debug.Log("LoadConfigComplete");
        initRequest += 1;
        isLoadCompleteGlobalConfig = true;
        LoadingManagerFill.Instance.UpdateLoadingDescKey("LOAD_GET_USER");
        OnInitRequestCompleted();
        SelectRegion();
    }

    #region use
    /// <summary>
    /// The skin-config request goes through whichever instance JudgeRegion or a ping handler
    /// picked; OnGetSkinDelegate calls this again on failure when no cached skins can be read.
    /// </summary>
    public void GetSkinConfig()
    {
        Debug.LogWarning("RETRY!!!!!!");

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Get,
            "/config/skins",
            false,
            String.Empty,
            OnGetSkinDelegate,
            10,
            false
            );
    }
    #endregion

    #region use

    /// <summary>
    /// With a stored token and user id the user is fetched with GET; otherwise a new user is
    /// created with PUT, and CreateUserDelegate stores the token from the reply.
    /// </summary>
    public void CreateOrPullUserInfo()
    {
        if (UserDao.Instance.JWTToken != String.Empty && UserDao.Instance.UserId != null)
        {
            RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Get,
              "/users/" + UserDao.Instance.UserId,
              true,
              String.Empty,
              GetUserDelegate,
              10,
              false
              );
        }else{
            RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Put,
              "/users",
              false,
              "{\"platform\":\"ios\"}",
              CreateUserDelegate,
              10,
              false
              );
        }
    }
    #endregion

    #region use
    /// <summary>
    /// A coroutine, so it can wait for LangController before building the path.
    /// </summary>
    public IEnumerator GetBoardInfo()
    {        
        string user_id = UserDao.Instance.UserId;
        // An empty or null user id is replaced by "10000" in the path.
        if (user_id == string.Empty || user_id == null)
        {
            user_id = "10000";
        }

        const string platform = "android";

        // Waits one frame at a time until LangController exists, since the language code is part
        // of the path.
        while(LangController.Instance == null)
        {
            yield return 0;
        }

        var lang = LangController.Instance.getLangCode().ToString().ToLower();
        var area = iOSEvtebexPlugins.GetRegionCode();
        var version = Application.version;

        // For user 10017, language code EN, region code US and version 1.2.3 the path is
        // /notices/10017/android/en/US/1.2.3; the platform segment is fixed.
        var requestStr = string.Format("/notices/{0}/{1}/{2}/{3}/{4}", user_id, platform, lang, area, version);
        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Get,
          requestStr,
          false,
          string.Empty,
          OnGetBoardDelegate,
          10,
          false
          );
    }
    #endregion

    void Update() {
    }

    #region response
    /// <summary>
    /// On success the user step is marked complete before the status is checked, so a nonzero
    /// status leaves UserDao unchanged yet still counts as loaded.
    /// </summary>
    void GetUserDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            initRequest += 1;
            isLoadCompleteCreateOrPullUserInfo = true;
            if ((int)data["status"] == 0)
            {
                UserDao.Instance.UserInfo = data["user_info"];
                UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
            }

            OnInitRequestCompleted();

        }
        else
        {
            // On failure, an earlier UserInfo and UserEconomicInfo let startup continue from
            // cache; without both, the fetch is retried with no limit.
            if (null != UserDao.Instance.UserInfo && null != UserDao.Instance.UserEconomicInfo)
            {
                Debug.Log("GetUserDelegateFromCache");
                initRequest += 1;
                isLoadCompleteCreateOrPullUserInfo = true;
                OnInitRequestCompleted();
            }
            else
            {
                // The retry leaves out the two trailing arguments of the first request, so it runs
                // with Request's defaults for them.
                RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Get,
    "/users/" + UserDao.Instance.UserId,
    true,
    String.Empty,
    GetUserDelegate
    );
            }
        }
    }

    /// <summary>
    /// On success the step counts as complete even when the status is nonzero, in which case
    /// nothing is stored and no name popup opens.
    /// </summary>
    void CreateUserDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            initRequest += 1;
            isLoadCompleteCreateOrPullUserInfo = true;
            if ((int)data["status"] == 0)
            {
                UserDao.Instance.UserInfo = data["user_info"];
                UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
                UserDao.Instance.JWTToken = data["jwt_token"].ValueAsString();

                // The server's name is saved locally first, so a local name exists even if the
                // popup is never answered; the popup callback then overwrites it, sets
                // CartoonMenuController.sName and posts the nickname through UpdateUserName.
                UserManager.Instance.saveLocalInputName(UserDao.Instance.UserName);
                // A new user picks a nickname, which replaces the server's default name.
                PopupsManager.Instance.OpenYourNamePopup((nick, token) => { saveLocalInputName(nick); CartoonMenuController.sName = nick; UpdateUserName(nick); });
            }
            OnInitRequestCompleted();
        }
        else
        {
            // A null or empty UserId does not take the cached path. Otherwise creation is
            // retried with no limit.
            if (!string.IsNullOrEmpty(UserDao.Instance.UserId))
            {
                Debug.Log("CreateUserDelegateFromCache");
                isLoadCompleteCreateOrPullUserInfo = true;
                UserManager.Instance.saveLocalInputName(UserDao.Instance.UserName);
                initRequest += 1;
                OnInitRequestCompleted();

            }
            else {
                RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Put,
                "/users",
                false,
                "{\"platform\":\"iOS\"}",
                CreateUserDelegate);
            }
        }

    }
    #endregion

    #region use
    /// <summary>
    /// On failure, cached skins count as loaded only if reading the skills key from
    /// ConfigDao.Instance.Skins does not throw; if it throws, the request is sent again, with no
    /// retry limit.
    /// </summary>
    void OnGetSkinDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK) {
            initRequest += 1;
            isLoadCompleteSkinConfig = true;
            ConfigDao.Instance.Skins = data;
            OnInitRequestCompleted();
        }else{
            try{
                var tmp = ConfigDao.Instance.Skins["skills"];
                Debug.Log("Get Skins From Cache");
                initRequest += 1;
                isLoadCompleteSkinConfig = true;
                OnInitRequestCompleted();
            }catch{
                GetSkinConfig();
            }
        }
    }
    #endregion

    public JsonData boardData{
        get{
            return _boardData;
        }
    }

    /// <summary>
    /// loadBoardCache is completed only after BoardDao has finished caching the board images, so
    /// that key can finish well after the board flag.
    /// </summary>
    IEnumerator CacheBoardImage(JsonData data){
        Debug.LogWarning("CacheBoardImage Start");
        yield return BoardDao.LoadBoardsImageCache(data);
        LoadingManager.Instance.LoadingComplete("conf", "loadBoardCache");
        Debug.LogWarning("CacheBoardImage Complete");
    }

    #region use
    /// <summary>
    /// A failed board request still marks both the board flag and loadBoardCache complete, so a
    /// missing notice board never blocks startup; boardData then keeps its earlier value.
    /// </summary>
    void OnGetBoardDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if(isOK){
            initRequest += 1;
            isLoadCompleteBoardInfo = true;
            _boardData = data;
            StartCoroutine(CacheBoardImage(data));
            Debug.LogWarningFormat("_boardData={0}", _boardData.ToJson());
            OnInitRequestCompleted();

        }else{
            Debug.Log("Get OnGetBoardDelegate Failed");
            initRequest += 1;
            LoadingManager.Instance.LoadingComplete("conf", "loadBoardCache");
            isLoadCompleteBoardInfo = true;
            OnInitRequestCompleted();
        }
    }
    #endregion

    #region use
    /// <summary>
    /// With no saved server choice, an unknown user region is set through
    /// RegionPopup.ChoseRegion(0) and the server is judged at once, while a known region hands over
    /// to LoadingManagerFill.OnSelectRegion. With a saved choice the server button is refreshed and
    /// the server judged.
    /// </summary>
    public void SelectRegion() {
        var isServerSelected = PlayerPrefs.GetInt("uServerAddressSet", 0);
        if (isServerSelected == 0)
        {
            if (GameUtils.UserRegion == GameUtils.UserRegionEnum.Unknown)
            {
                RegionPopup.ChoseRegion(0);
                UserManager.Instance.JudgeRegion();
            }else{
                LoadingManagerFill.Instance.OnSelectRegion();
            }
        }
        else
        {
            updateServerAddBtn();
        }
    }
    /// <summary>
    /// Refreshes the ServerStateBtn control when the scene has one, then runs JudgeRegion in either
    /// case.
    /// </summary>
    public void updateServerAddBtn() {
        GameObject serviceState = GameObject.FindGameObjectWithTag("ServerStateBtn");
        if (serviceState != null) {
            ServerStateBtnController ssbc = serviceState.GetComponent<ServerStateBtnController>();
            if (ssbc != null) {
                ssbc.updateUI();
            }
        }
        JudgeRegion();
    }
    #endregion

    #region 3rd login
    /// <summary>
    /// Links a third-party account to the current user. The body carries force as a JSON boolean.
    /// The arguments are kept in the _last_ fields and in the parameter dictionary, whose platform
    /// entry the reply handler casts back to PlatformType.
    /// </summary>
    public void Update3rdLogin(PlatformType platform, string token, string uid, bool force = false) {
        _last_token = token;
        _last_platform = platform;
        _last_uid = uid;
        string forceS = "true";
        if (!force) {
            forceS = "false";
        }
        JsonData jd3rd = new JsonData();
        jd3rd["platform"] = platform.ToString();
        jd3rd["token"] = token;
        jd3rd["uid"] = uid;
        jd3rd["force"] = force;
        string body = jd3rd.ToJson();
        Debug.LogFormat("3rdLogin:{0}", body);
        string url = "/users/" + UserDao.Instance.UserId + "/3rdlogin";
        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["token"] = token;
        rpd["uid"] = uid;
        rpd["platform"] = platform;
        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                body,
                Update3rdLoginDelegate, rpd);
    }
    /// <summary>
    /// Status 1 opens the conflict popup with logout3rd and change3rdAccount as its actions and
    /// clears the success flag. Status 2 replaces user info, economic info and JWT with the reply's
    /// before uploading name and avatar, and status 0 keeps the current data and uploads them.
    /// Other statuses and failed requests change nothing.
    /// </summary>
    void Update3rdLoginDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        Debug.LogFormat("isOK:{0}", isOK);
        if (isOK)
        {
            if (data["status"].ValueAsInt() == 1)
            {
                PopupsManager.Instance.OpenAlertPopup(I18N.instance.getValue("^UM_FB_CONFLICT"),
                    I18N.instance.getValue("^UM_FB_CONFLICT_MSG"),
                    logout3rd, change3rdAccount);
                isUpdate3rdPartyLogin = false;
            }
            else if (data["status"].ValueAsInt() == 2)
            {
                UserDao.Instance.UserInfo = data["user_info"];
                UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
                UserDao.Instance.JWTToken = data["jwt_token"].ValueAsString();
                isUpdate3rdPartyLogin = true;
                Update3rdNameAvatar((PlatformType)parameterPass["platform"]);
                
            }
            else if (data["status"].ValueAsInt() == 0)
            {
                isUpdate3rdPartyLogin = true;
                Update3rdNameAvatar((PlatformType)parameterPass["platform"]);
            }
        }
        else
        {
        }
    }


    /// <summary>
    /// Posts the platform's name and avatar URL from ShareSDKHelper, and the reply replaces
    /// UserInfo through UpdateFBNameAvatarDelegate; nothing is sent unless the last link reply set
    /// isUpdate3rdPartyLogin.
    /// </summary>
    public void Update3rdNameAvatar(PlatformType platform) {
        if(isUpdate3rdPartyLogin){

            string name = ShareSDKHelper.getInstance().getName(platform);
            string avatarUrl = ShareSDKHelper.getInstance().getAvatarUrl(platform);

            string url = "/users/" + UserDao.Instance.UserId;
            JsonData jsonData = new JsonData();
            jsonData["user_name"] = name;
            jsonData["avatar_url"] = avatarUrl;

            string body = jsonData.ToJson();


            RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                body,
                UpdateFBNameAvatarDelegate);
        }
    }

    /// <summary>
    /// Logs out of the last platform only when the menu controller exists, since its ShareSDK
    /// object is passed in.
    /// </summary>
    void logout3rd(){
        if(CartoonMenuController.instance != null){
            ShareSDKHelper.getInstance().onLogout(CartoonMenuController.instance.mShareSDK, _last_platform);
        }
    }

    /// <summary>
    /// Resends the last link request with force true; this is the conflict popup's other action.
    /// </summary>
    void change3rdAccount(){
        Update3rdLogin(_last_platform, _last_token, _last_uid, true);
    }

    #endregion

    #region fb

    /// <summary>
    /// The body is built by concatenation, and facebook_id goes in unquoted, so it is valid JSON
    /// only when FBID is a number literal. For token abc, id 123 and force false it reads
    /// {"facebook_token":"abc","facebook_id":123,"force":false}.
    /// </summary>
    public void UpdateFB(string FBToken, string FBID, bool force = false) {
        _last_fb_token = FBToken;
        _last_fbid = FBID;
        string forceS = "true";
        if (!force) {
            forceS = "false";
        }
        string body = "{\"facebook_token\":\"" + FBToken + "\",\"facebook_id\":" + FBID + ",\"force\":" + forceS +"}";
        string url = "/users/" + UserDao.Instance.UserId + "/fb";
        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["FBToken"] = FBToken;
        rpd["FBID"] = FBID;
        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                body,
                UpdateFBDelegate, rpd);   
        
    }

    /// <summary>
    /// Follows Update3rdLoginDelegate, with LogoutFB and ChangeFBAccount as the popup actions; on
    /// status 0 or 2 it also reports the Facebook login with the id and token kept in the parameter
    /// dictionary.
    /// </summary>
    void UpdateFBDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass) {
        Debug.LogFormat("isOK:{0}", isOK);
        if (isOK) {
            if (data["status"].ValueAsInt() == 1)
            {
                PopupsManager.Instance.OpenAlertPopup(I18N.instance.getValue("^UM_FB_CONFLICT"),
                    I18N.instance.getValue("^UM_FB_CONFLICT_MSG"),
                    LogoutFB, ChangeFBAccount);
                isUpdateFBSuccess = false;
            }
            else if (data["status"].ValueAsInt() == 2)
            {
                UserDao.Instance.UserInfo = data["user_info"];
                UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
                UserDao.Instance.JWTToken = data["jwt_token"].ValueAsString();
                isUpdateFBSuccess = true;
                UpdateFBNameAvatar();
                DortevoReport.FacebookLogin(UserDao.Instance.UserId, (string)parameterPass["FBID"], (string)parameterPass["FBToken"]);

            }
            else if (data["status"].ValueAsInt() == 0)
            {
                isUpdateFBSuccess = true;
                UpdateFBNameAvatar();
                DortevoReport.FacebookLogin(UserDao.Instance.UserId, (string)parameterPass["FBID"], (string)parameterPass["FBToken"]);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Needs both a successful link and FBHelper's name and avatar being ready; if either is
    /// missing nothing is queued, so this has to be called again to upload them.
    /// </summary>
    public void UpdateFBNameAvatar() {
        if (isUpdateFBSuccess && FBHelper.getInstance().IsAvatarNameGot) { // avatorName异步初始化
            string url = "/users/" + UserDao.Instance.UserId;
            JsonData jsonData = new JsonData();
            jsonData["user_name"] = FBHelper.getInstance().getName();
            jsonData["avatar_url"] = FBHelper.getInstance().getAvatarUrl();
            string body = jsonData.ToJson();
            RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                body,
                UpdateFBNameAvatarDelegate);
        }
    }


    /// <summary>
    /// On success the whole UserInfo is replaced with the reply; both the Facebook and the
    /// third-party uploads land here.
    /// </summary>
    void UpdateFBNameAvatarDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass) {
        Debug.LogFormat("isOK:{0}", isOK);
        if (isOK) {
            Debug.Log(data.ToJson());
            UserDao.Instance.UserInfo = data;
        }
    }

    void TESTGetUserName() {
        Debug.LogError(UserDao.Instance.UserName);
        Debug.LogError(UserDao.Instance.AvatarUrl);
    }

    void LogoutFB(){
        FBHelper.getInstance().onLogout();
    }

    void ChangeFBAccount(){
        UpdateFB(_last_fb_token, _last_fbid, true);
    }
    #endregion

    #region use
    /// <summary>
    /// Reports coins earned offline. The callback always receives the requested coin count, not a
    /// server value, even when the request failed: OfflinePlay(50, cb) ends in cb(isOK, 50). The
    /// reply body is not read.
    /// </summary>
    public void OfflinePlay(int coins, OnOfflinePlayDelegate onOfflinePlayDelegate = null)
    {
        JsonData jsonData = new JsonData();
        jsonData["coin_count"] = coins;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onOfflinePlayDelegate;
        rpd["gainMoney"] = coins;

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Put,
                "/users/" + UserDao.Instance.UserId + "/offline",
                true,
                jsonData.ToJson(),
                OnDelegateOfflinePlay, rpd
            );
    }

    void OnDelegateOfflinePlay(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
        }
        if (parameterPass["delegate"] != null)
        {
            OnOfflinePlayDelegate del = (OnOfflinePlayDelegate)parameterPass["delegate"];
            del(isOK, (int)parameterPass["gainMoney"]);
        }
    }
    #endregion

    #region use
    public void AdGameView(OnAdGameViewDelegate onAdGameViewDelegate = null)
    {
        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onAdGameViewDelegate;//返回上一步

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Put,
                "/users/" + UserDao.Instance.UserId + "/ad/game",
                true,
                String.Empty,
                OnDelegateAdGameView, rpd
            );
    }

    void OnDelegateAdGameView(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        // The reward is derived: MoneyInt is read before and after the reply replaces
        // UserEconomicInfo, so 120 before and 150 after gives 30. A failed request reports 0.
        int gotCoins = 0;


        if (isOK)
        {
            int old_money = UserDao.Instance.MoneyInt;
            UserDao.Instance.UserEconomicInfo = data;
            int new_money = UserDao.Instance.MoneyInt;
            gotCoins = new_money - old_money;
        }
        if (parameterPass["delegate"] != null)
        {
            OnAdGameViewDelegate del = (OnAdGameViewDelegate)parameterPass["delegate"];
            del(isOK, gotCoins);
        }
    }
    #endregion

    #region use
    /// <summary>
    /// Only non-null arguments go into the body, so passing null for a field leaves it out of the
    /// update.
    /// </summary>
    public void UpdateUserInfo(string userName, string avatarUrl, string langCode, string regionCode, string endpoingId, string platform)
    {
        JsonData jsonData = new JsonData();
        if (userName != null)
        {
            jsonData["user_name"] = userName;
        }
        if (avatarUrl != null)
        {
            jsonData["avatar_url"] = avatarUrl;
        }
        if (endpoingId != null)
        {
            jsonData["endpoint_id"] = endpoingId;
        }
        if (regionCode != null)
        {
            jsonData["region_code"] = regionCode;
        }
        if (langCode != null)
        {
            jsonData["language_code"] = langCode;
        }
        if(platform != null){
            jsonData["platform"] = platform;
        }

        string url = "/users/" + UserDao.Instance.UserId;
        string body = jsonData.ToJson();

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
            url,
            true,
            body,
            UpdateUserInfoDelegate);
    }

    /// <summary>
    /// LoadComplete runs whether or not the post succeeded, so the userManagerLoadingComplete key
    /// never waits on a good reply, and any caller of UpdateUserInfo triggers it.
    /// </summary>
    void UpdateUserInfoDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        Debug.LogFormat("isOK:{0}", isOK);
        if (isOK)
        {
            Debug.Log(data.ToJson());
            UserDao.Instance.UserInfo = data;
        }
        else
        {

        }
        LoadComplete();
    }
    #endregion

    #region 皮肤
    /// <summary>
    /// The body is concatenated with the BuyMethod name, e.g. {"method":"buy",
    /// "buy_method":"gems"}; skinId goes into the URL as given.
    /// </summary>
    public void BuySkin(string skinId, OnBuySkinCompleteDelegate onBuySkinCompleteDelegate = null, BuyMethod buyMethod = BuyMethod.money)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/skins/" + skinId;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["skin_id"] = skinId;
        rpd["delegate"] = onBuySkinCompleteDelegate;//返回上一步

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                "{\"method\":\"buy\", \"buy_method\":\""+buyMethod.ToString()+"\"}",
                OnBuySkinDelegate, rpd
            );
    }

    /// <summary>
    /// The skin id handed to the callback comes from the parameter dictionary, so it matches the
    /// request even when the reply failed.
    /// </summary>
    void OnBuySkinDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnBuySkinCompleteDelegate del = (OnBuySkinCompleteDelegate)parameterPass["delegate"];
            string skin_Id = (string)(parameterPass["skin_id"]);
            del(isOK, skin_Id);
        }
    }
    #endregion

    #region 在装备页获得金币
    /// <summary>
    /// Same URL as BuySkin, told apart by the method field view_ad.
    /// </summary>
    public void ViewSkinAd(string skinId, OnViewSkinAdCompleteDelegate onViewSkinAdCompleteDelegate = null)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/skins/" + skinId;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["skin_id"] = skinId;
        rpd["delegate"] = onViewSkinAdCompleteDelegate;//返回上一步

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                "{\"method\":\"view_ad\"}",
                OnViewSkinAdDelegate, rpd
            );
    }

    /// <summary>
    /// Owned state and ad view count are read from UserDao after the update, so on failure they
    /// reflect the cached economic info.
    /// </summary>
    void OnViewSkinAdDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnViewSkinAdCompleteDelegate del = (OnViewSkinAdCompleteDelegate)parameterPass["delegate"];
            string skin_Id = (string)(parameterPass["skin_id"]);
            bool isSkinOwned = UserDao.Instance.hasOwnedSkin(skin_Id);
            int skinAdViewCount = UserDao.Instance.GetSkinAdViewCount(skin_Id);
            del(isOK, skin_Id, skinAdViewCount, isSkinOwned);
        }
    }
    #endregion

    #region use
    /// <summary>
    /// Posts only user_name, and the reply replaces UserInfo before the callback runs.
    /// </summary>
    public void UpdateUserName(string userName, OnUpdateUserNameComplete onUpdateUserNameComplete = null)
    {
        string url = "/users/" + UserDao.Instance.UserId;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onUpdateUserNameComplete;//返回上一步

        JsonData jdbody = new JsonData();
        jdbody["user_name"] = userName;

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnUpdateUserNameDelegate, rpd
            );
    }

    public void OnUpdateUserNameDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnUpdateUserNameComplete del = (OnUpdateUserNameComplete)parameterPass["delegate"];
            del(isOK);//True or False
        }
    }
    #endregion

    #region use
    /// <summary>
    /// Without a GameController there is no game id, so the callback gets false and 0 at once and
    /// no request is sent.
    /// </summary>
    public void GetLastGameCoin(OnGetLastGameCoinComplete onGetLastGameCoinComplete = null)
    {
        if (null == GameController.Instance) {
            if (null != onGetLastGameCoinComplete) {
                onGetLastGameCoinComplete(false, 0);
            }
            return;
        }
        string url = "/users/" + UserDao.Instance.UserId + "/games/" + GameController.Instance.GameId + "/coins";

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onGetLastGameCoinComplete;//返回上一步

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Get,
                url,
                true,
                String.Empty,
                OnGetLastGameCoinDelegate, rpd
            );
    }

    /// <summary>
    /// The coins field is read as a string and converted, so it must hold integer text; a failed
    /// request gives the callback 0.
    /// </summary>
    public void OnGetLastGameCoinDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        int last_game_coins = 0;
        if (isOK)
        {
            last_game_coins = Convert.ToInt32(data["coins"].ValueAsString());
        }
        if (parameterPass["delegate"] != null)
        {
            OnGetLastGameCoinComplete del = (OnGetLastGameCoinComplete)parameterPass["delegate"];
            del(isOK, last_game_coins);//True or False
        }
    }
    #endregion

	#region use
    /// <summary>
    /// Tiles use the same buy body as skins, built here with JsonData instead of concatenation.
    /// </summary>
    public void BuyTile(string tileId, OnBuyTileComplete onBuyTileComplete = null, BuyMethod buyMethod = BuyMethod.money)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/tiles/" + tileId;


        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onBuyTileComplete;//返回上一步

        JsonData jdbody = new JsonData();
        jdbody["method"] = "buy";
        jdbody["buy_method"] = buyMethod.ToString();

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnBuyTileDelegate, rpd
            );
    }

    public void OnBuyTileDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnBuyTileComplete del = (OnBuyTileComplete)parameterPass["delegate"];
            del(isOK);
        }
    }
	#endregion

    #region use
    /// <summary>
    /// BuyItem and UseItem share the items URL and differ in method and in buy_method, which only
    /// purchases send.
    /// </summary>
    public void BuyItem(string itemId, int count = 1, OnBuyItemComplete onBuyItemComplete = null, BuyMethod buyMethod = BuyMethod.money)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/items/" + itemId;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onBuyItemComplete;//返回上一步

        JsonData jdbody = new JsonData();
        jdbody["method"] = "buy";
        jdbody["count"] = count;
        jdbody["buy_method"] = buyMethod.ToString();

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnBuyItemDelegate, rpd
            );
    }

    public void OnBuyItemDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnBuyItemComplete del = (OnBuyItemComplete)parameterPass["delegate"];
            del(isOK);
        }
    }
    #endregion

    #region use
    public void UseItem(string itemId, int count = 1, OnUseItemComplete onUseItemComplete = null)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/items/" + itemId;

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onUseItemComplete;//返回上一步

        JsonData jdbody = new JsonData();
        jdbody["method"] = "use";
        jdbody["count"] = count;

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnUseItemDelegate, rpd
            );
    }

    public void OnUseItemDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnUseItemComplete del = (OnUseItemComplete)parameterPass["delegate"];
            del(isOK);
        }
    }
    #endregion

    #region use
    /// <summary>
    /// PUT with an empty body; the cooldown end handed back is read from the updated economic info.
    /// </summary>
    public void ViewLotteryAd(OnViewLotteryAdComplete onViewLotteryAdComplete)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/ad/lottery";


        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onViewLotteryAdComplete;//返回上一步

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Put,
                url,
                true,
                String.Empty,
                OnViewLotteryAdDelegate, rpd
            );
    }

    public void OnViewLotteryAdDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data;
        }
        if (parameterPass["delegate"] != null)
        {
            OnViewLotteryAdComplete del = (OnViewLotteryAdComplete)parameterPass["delegate"];
            if (isOK)
            {
                // DateTime.Parse throws if lottery_cooldown_time is not a parsable date; a failed
                // request passes new DateTime(), which is DateTime.MinValue.
                DateTime date = DateTime.Parse(UserDao.Instance.UserEconomicInfo["lottery_cooldown_time"].ValueAsString());
                del(isOK, date);
            }
            else
            {
                del(isOK, new DateTime());
            }
        }
    }
    #endregion

    #region use
    /// <summary>
    /// crownList is serialized and parsed back so it lands in the body as a JSON array rather than
    /// as a string.
    /// </summary>
    public void RedeemTreasure(List<string> crownList, OnBuyTreasureComplete onBuyTreasureComplete)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/treasure";


        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onBuyTreasureComplete;//返回上一步


        JsonData jdbody = new JsonData();
        jdbody["method"] = "redeem";
        jdbody["crownList"] = JsonMapper.ToObject(JsonMapper.ToJson(crownList));

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnBuyTreasureDelegate, rpd
            );
    }

    /// <summary>
    /// A fixed request: the path ends in treasure type 2 and item_id is always 1103.
    /// </summary>
    public void NewbieTreasure(OnBuyTreasureComplete onBuyTreasureComplete)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/treasure/2";


        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onBuyTreasureComplete;//返回上一步


        JsonData jdbody = new JsonData();
        jdbody["method"] = "newbie";
        jdbody["item_id"] = "1103";

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnBuyTreasureDelegate, rpd
            );
    }

    /// <summary>
    /// All three treasure calls share OnBuyTreasureDelegate, so every reply is expected to carry a
    /// treasures object.
    /// </summary>
    public void BuyTreasure(string treasureType, string itemId, OnBuyTreasureComplete onBuyTreasureComplete)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/treasure/" + treasureType;


        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onBuyTreasureComplete;//返回上一步


        JsonData jdbody = new JsonData();
        jdbody["method"] = "buy";
        jdbody["item_id"] = itemId;

        RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnBuyTreasureDelegate, rpd
            );
    }

    public void OnBuyTreasureDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            // Economic info sits inside treasures here, unlike in the other purchase replies.
            UserDao.Instance.UserEconomicInfo = data["treasures"]["economic_info"];
        }

        if (parameterPass["delegate"] != null)
        {
            OnBuyTreasureComplete del = (OnBuyTreasureComplete)parameterPass["delegate"];
            if (isOK)
            {
                int addMoney = data["treasures"]["add_money"].ValueAsInt();
                int addGems = data["treasures"]["add_gems"].ValueAsInt();
                IList<JsonData> extractItems = data["treasures"]["extract_item"].ValueAsArray();
                // An empty or unparseable cooldown string leaves cdTime at DateTime.MinValue, and
                // the parse error is only logged.
                string cdStr = data["treasures"]["cooldown_time"].ValueAsString();

                DateTime cdTime = new DateTime();
                if (cdStr != string.Empty)
                {
                    try
                    {
                        Debug.Log(cdStr);
                        cdTime = DateTime.Parse(cdStr);
                        Debug.Log(cdTime);
                    }
                    catch
                    {
                        Debug.Log("error");
                    }
                }

                List<LotteryEntry> gotLotteryEntries = new List<LotteryEntry>();

                // Each extracted item becomes a LotteryEntry resolved against SkinDao's id map, in
                // reply order.
                foreach (JsonData e_jd in extractItems)
                {
                    JsonData data_for_parse = e_jd;
                    LotteryEntry lot_enty = new LotteryEntry();
                    lot_enty.Parse(data_for_parse, SkinDao.Instance.IdToSkllEntreisDic);

                    gotLotteryEntries.Add(lot_enty);
                }

                del(isOK, addMoney, addGems, cdTime, gotLotteryEntries);
            }
            else
            {
                // Failure passes a null entry list, so a callback that hands gotEntries to
                // updateRateConditionForChest must skip this case.
                del(isOK, 0, 0, new DateTime(), null);
            }
        }
    }
    #endregion

    #region iap
    /// <summary>
    /// reception must be JSON text, since it is parsed into the body as an object. With no RestApi
    /// instance nothing is sent and the callback is never called.
    /// </summary>
    public void IapBuy(string reception, string transactionID, OnIapBuyComplete onIapBuyComplete)
    {
        string url = "/users/" + UserDao.Instance.UserId + "/iap";

        Dictionary<string, object> rpd = new Dictionary<string, object>();
        rpd["delegate"] = onIapBuyComplete;//返回上一步
        rpd["transactionID"] = transactionID;


        JsonData jdbody = new JsonData();
        jdbody["reception"] = JsonMapper.ToObject(reception);

        if (null != RestApi.RestApi.Instance)
        {
            RestApi.RestApi.Instance.Request(BestHTTP.HTTPMethods.Post,
                url,
                true,
                jdbody.ToJson(),
                OnIapBuyDelegate, rpd
            );
        }
    }

    /// <summary>
    /// The transaction id comes back from the parameter dictionary, so the caller can tie the reply
    /// to its purchase whether or not it succeeded.
    /// </summary>
    public void OnIapBuyDelegate(bool isOK, LitJson.JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
            Debug.LogFormat("Gems={0}", UserDao.Instance.Gems);
        }
        if (parameterPass["delegate"] != null)
        {
            OnIapBuyComplete del = (OnIapBuyComplete)parameterPass["delegate"];

            if (null != del)
            {
                del(isOK, parameterPass["transactionID"] as string);
            }
        }
    }
    #endregion










    /// <summary>
    /// Called after every init step, but it acts only when all four flags are true. Then skins load
    /// into SkinDao, userManagerRequestCompleted is set, and language, region, endpoint and
    /// platform android are posted; the reply completes the last loading key. Any further call with
    /// all flags true repeats this.
    /// </summary>
    void OnInitRequestCompleted()
    {
        Debug.LogFormat("initRequest={0},totalInitRequest={1}", initRequest, totalInitRequest);
        if (isLoadCompleteBoardInfo 
            && isLoadCompleteSkinConfig
            && isLoadCompleteGlobalConfig 
            && isLoadCompleteCreateOrPullUserInfo) {
            if (null != networkFailInfoObject) {
                networkFailInfoObject.GetComponent<AlertTitlePopup>().Close();
                networkFailInfoObject = null;
            }
            SkinDao.Instance.LoadSkins();
            Debug.LogFormat("username:{0}", UserDao.Instance.UserName);

            userManagerRequestCompleted = true;
            string regionPlatform = "UNKNOWN";
            regionPlatform = "android";
            UpdateUserInfo(null, null, LangController.Instance.getLangCode().ToString(), iOSEvtebexPlugins.GetRegionCode(), iOSEvtebexPlugins.GetPinpointEndpointId(), regionPlatform);
        }
    }
    /// <summary>
    /// Zeroes the phase both in memory and in prefs.
    /// </summary>
    public void resetPhase() {
        phase = 0;
        PlayerPrefs.SetInt("BeginnersGuidePhase", 0);
    }

    /// <summary>
    /// Loads the saved phase. At phase 0 the first run ever sends BEGINNER_PHASE_GO with P 0 and
    /// sets a pref so later runs send BEGINNER_PHASE_CURRENT instead; other phases send nothing.
    /// </summary>
    public void initPhase() {
        phase = PlayerPrefs.GetInt("BeginnersGuidePhase", 0);
        if (phase == 0)
        {
            if (PlayerPrefs.GetInt("FirstTimeFinishInitBeginnerGuide", 0) == 0)
            {
                var tmpDic = EventRepotController.getUnRelateGameReportDicBase();
                tmpDic["P"] = 0;
                DortevoReport.Send(EventTag.BEGINNER_PHASE_GO, tmpDic);
                PlayerPrefs.SetInt("FirstTimeFinishInitBeginnerGuide", 1);
            }
            else
            {
                var tmpDic = EventRepotController.getUnRelateGameReportDicBase();
                tmpDic["P"] = phase;
                DortevoReport.Send(EventTag.BEGINNER_PHASE_CURRENT, tmpDic);
            }
        }
    }

    /// <summary>
    /// Writes only the pref, not phase, so it takes effect at the next initPhase; Start calls it
    /// before initPhase, so it applies in the same run.
    /// </summary>
    public void completePhase() {
        PlayerPrefs.SetInt("BeginnersGuidePhase", 3);
    }

    void syncPhase() {
        PlayerPrefs.SetInt("BeginnersGuidePhase", phase);
    }

    public int GetBeginnersCurrentPhase() {
        return phase;
    }

    /// <summary>
    /// Advances and saves the phase, hides the beginner blocker once past fianlPhase and reports
    /// the new phase. From phase 2 one call gives 3, which hides the blocker and makes
    /// CheckIfBeginnersFinshed true.
    /// </summary>
    public void PushBeginnersToNextPhase() {
        phase ++;
        syncPhase();
        if (phase > fianlPhase) {
            if((CanvasBeginnerBlocker.instance != null) && (CanvasBeginnerBlocker.instance.gameObject != null)){
                    CanvasBeginnerBlocker.instance.gameObject.SetActive(false);
            }

        }
        var tmpDic = EventRepotController.getUnRelateGameReportDicBase();
        tmpDic["P"] = phase;
        DortevoReport.Send(EventTag.BEGINNER_PHASE_GO, tmpDic);
    }

    public bool CheckIfBeginnersFinshed() {
        if (phase > fianlPhase) {
            return true;
        }
        return false;
    }



    /// <summary>
    /// Defaults make a never-rated install eligible: LAST_RATED_VERSION falls back to the current
    /// version and RATE_COOLDOWN_UNTIL to now, which passes the &gt;= check. A rated install is
    /// eligible again only for a newer version, and GlobalConfigManager.sEnableRate must also be
    /// true. RateBox statistics are cleared on every call.
    /// </summary>
    public void initCanShowRate() {
        ClearRateData();
        string latestRateVersion = PlayerPrefs.GetString("LAST_RATED_VERSION", Application.version);
        bool isRated = Convert.ToBoolean(PlayerPrefs.GetInt("HAVE_RATED_BEFORE", 0));
        long cdEnd = Convert.ToInt64(PlayerPrefs.GetString("RATE_COOLDOWN_UNTIL", DateTime.UtcNow.Ticks.ToString()));
        if (!isRated || compareTwoVersionsString(Application.version, latestRateVersion)) {
            if (DateTime.UtcNow.Ticks >= cdEnd && GlobalConfigManager.sEnableRate) {
                canShowRate = true;
            }
        }
    }
    /// <summary>
    /// Compares only five-character versions such as 1.2.3, at positions 0, 2 and 4;
    /// Convert.ToInt64 on a char gives its UTF-16 code, which orders single digits correctly. 1.3.0
    /// against 1.2.9 returns true, while 1.10.0 has six characters and returns false.
    /// </summary>
    bool compareTwoVersionsString(string current, string rated) {
        if (current.Length == 5 && rated.Length == 5) {
            if (Convert.ToInt64(current[0]) > Convert.ToInt64(rated[0])) {
                return true;
            } else if (Convert.ToInt64(current[0]) == Convert.ToInt64(rated[0])) {
                if (Convert.ToInt64(current[2]) > Convert.ToInt64(rated[2])) {
                    return true;
                }
                else if (Convert.ToInt64(current[2]) == Convert.ToInt64(rated[2]) &&
                    Convert.ToInt64(current[4]) > Convert.ToInt64(rated[4])) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Pushes the next prompt at least one day ahead, stored as UTC ticks in a string pref.
    /// </summary>
    public void goIntoCooldown() {
        long dayCooldownTime = TimeSpan.TicksPerDay;// 1天
        PlayerPrefs.SetString("RATE_COOLDOWN_UNTIL", (DateTime.UtcNow.Ticks + dayCooldownTime).ToString());
    }

    /// <summary>
    /// Winning with ten or more kills sets showRate; this method never clears it.
    /// </summary>
    public void updateRateConditionForGameResult(int rank, int killCount) {
        if (rank == 1 && killCount >= 10) {
            showRate = true;
        }
    }

    /// <summary>
    /// Only skins and tiles count: any one that is not time_limit sets showRate at once, otherwise
    /// three time_limit ones are needed. Two time_limit skins and an item give 2, so nothing
    /// changes.
    /// </summary>
    public void updateRateConditionForChest(List<LotteryEntry> gotEntries)
    {
        int skinNum = 0;
        bool hasBigCardItem = false;
        for (int i = 0; i < gotEntries.Count; i++)
        {
            LotteryEntry target = gotEntries[i];
            if (target.ItemType == "skins" || target.ItemType == "tiles")
            {
                if (target.CardType == "time_limit")
                {
                    skinNum++;
                }
                else
                {
                    hasBigCardItem = true;
                    break;
                }
            }
        }
        if (hasBigCardItem || skinNum >= 3)
        {
            showRate = true;
        }
    }

    /// <summary>
    /// askForRate is called by name through Invoke one second later, so renaming it breaks this
    /// call.
    /// </summary>
    public void checkToShowRate() {
        if (canShowRate && showRate && CheckIfBeginnersFinshed()) {
            Invoke("askForRate", 1.0f);
        }
    }

    public bool checkIfShowRate() {
        if (canShowRate && showRate && CheckIfBeginnersFinshed()) {
            return true;
        }
        return false;
    }

    public void askForRate() {
        // Shows only in the CartoonMenu scene and only while askingForRate is false; once set
        // here, it blocks further prompts until other code clears it.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "CartoonMenu" && !askingForRate) {
            askingForRate = true;
            // Random.Range with ints excludes the upper bound, so ABTest is 1 or 2 and picks the
            // matching text keys.
            ABTest = UnityEngine.Random.Range(1, 3);
            string sn = ABTest.ToString();
            string title = I18N.instance.getValue("^RATE_ASK_TITLE_" + sn);
            string info = I18N.instance.getValue("^RATE_ASK_DESC_" + sn);
            string yes = I18N.instance.getValue("^RATE_ASK_YES_" + sn);
            string no = I18N.instance.getValue("^RATE_ASK_NO_" + sn);
            PopupsManager.Instance.OpenAlertBtnTextPopup(title, info, yes, no,
                rejectRate, requestRate);

            // The cooldown starts when the prompt opens, whatever the answer.
            goIntoCooldown();
            var d = EventRepotController.getUnRelateGameReportDicBase();
            d["T"] = ABTest;
            DortevoReport.Send(EventTag.ASK_RATE_SHOW, d);
        }
    }

    public void rejectRate() {
        var d = EventRepotController.getUnRelateGameReportDicBase();
        d["T"] = ABTest;
        d["A"] = 0;
        DortevoReport.Send(EventTag.ASK_RATE_REPLY, d);
    }

    /// <summary>
    /// Accepting records the rated flag and current version, so initCanShowRate allows another
    /// prompt only after a newer version.
    /// </summary>
    public void requestRate() {
        PlayerPrefs.SetInt("HAVE_RATED_BEFORE", 1);
        PlayerPrefs.SetString("LAST_RATED_VERSION", Application.version);
        ShowRate();
    }

    /// <summary>
    /// Adds to RateBox's custom counter before showing its dialog, then reports answer 1.
    /// </summary>
    public void ShowRate() {
        PaperPlaneTools.RateBox.Instance.IncrementCustomCounter(1);
        PaperPlaneTools.RateBox.Instance.Show();

        var d = EventRepotController.getUnRelateGameReportDicBase();
        d["T"] = ABTest;
        d["A"] = 1;
        DortevoReport.Send(EventTag.ASK_RATE_REPLY, d);
    }

    void ClearRateData() {
        PaperPlaneTools.RateBox.Instance.ClearStatistics();
    }

    public void saveLocalInputName(string name) {
        PlayerPrefs.SetString(PREFS_UNAME_KEY, name);
    }

    /// <summary>
    /// Returns null when no name was ever saved; getLocalUID behaves the same for the user id.
    /// </summary>
    public string getLocalInputName() {
        return PlayerPrefs.GetString(PREFS_UNAME_KEY, null);
    }

    public static void saveLocalUID(string uid) {
        PlayerPrefs.SetString(PREFS_UID_KEY, uid);
    }

    public static string getLocalUID() {
        return PlayerPrefs.GetString(PREFS_UID_KEY, null);
    }
}
