/*
 * Downloads a JSON configuration for the running app version and applies it to static switches,
 * URLs and the offline coin table. If the download fails, it falls back to the last successful
 * copy kept in PlayerPrefs. GlobalConfigInit sends the request, and onRequestFinishedDelegate
 * picks the fresh or cached JSON or retries. SetGlobalConfig then checks the minimum version and
 * calls the completion callback only when the app is new enough. It also starts asset bundle and
 * file downloads. Start seeds the coin table that SetGlobalConfig overwrites in place, and every
 * static switch keeps its default until a config supplies it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using LitJson;
using System;
using System.IO;

public class GlobalConfigManager : MonoBehaviour
{

    /// <summary>
    /// The first placeholder takes Application.version and the second the platform name, so each
    /// app version reads its own file.
    /// </summary>
    const string pathTemplate = "https://s3-ap-southeast-1.amazonaws.com/jumpball-conf/{0}/{1}_conf.json";

    /// <summary>
    /// Handed to GlobalConfigInit. It is invoked only from SetGlobalConfig, and only when the
    /// running version is not below the configured minimum.
    /// </summary>
    public delegate void LoadGlobalConfigComplete();
    public static GlobalConfigManager Instance = null;

    public GameObject rateBoxPrefab;

    /// <summary>
    /// These static switches start false and change only when an applied config contains the
    /// matching key.
    /// </summary>
    public static bool sEnableChinaRegion = false;

    public static bool sEnableLoadAssetDelayAudio = false;
    public static bool sEnableLoadAssetDelayUISprite = false;
    public static bool sEnableLoadAssetDelayPrefab = false;
    public static bool sEnableLoadAssetDelayTexture = false;

    public static bool sEnableRate = false;

    /// <summary>
    /// Coins per offline rank, with rank 1 at index 0. Start seeds it and the offline_coins key can
    /// replace it.
    /// </summary>
    public static List<int> sOfflineRankCoins = new List<int>();

    private string mEndGameShareUrl = "http://share.example/get_game/ingame/overshare?host=jumpball";
    private LoadGlobalConfigComplete mLoadGlobalConfigComplete;
    private static string upgradeUrl = null;
    private static string upgradeMinimumVersion = null;
    private static JsonData globalConfig = null;

    /// <summary>
    /// Length of the default coin table, and the number of slots offline_coins overwrites in place
    /// before it starts appending.
    /// </summary>
    private static int DEFAULT_MAX_RANK = 11;

    public string EndGameShareUrl
    {
        get
        {
            return mEndGameShareUrl;
        }
        set
        {
            mEndGameShareUrl = value;
        }
    }

    /// <summary>
    /// Replaced by the feedback_url key when a config contains it.
    /// </summary>
    public string feedbackUrl = "http://baidu.com";

    // Use this for initialization
    void Start()
    {
        // Clearing first keeps the table at exactly DEFAULT_MAX_RANK entries. Resulting defaults:
        // rank 1 gets 60, rank 2 gets 50, rank 3 gets 40, ranks 4 to 7 get 30 and ranks 8 to 11
        // get 20.
        sOfflineRankCoins.Clear();
        for (int i = 0; i < DEFAULT_MAX_RANK; ++i) {
            int coin = 10;
            switch (i + 1) {
            case 1:
                coin = 60;
                break;
            case 2:
                coin = 50;
                break;
            case 3:
                coin = 40;
                break;
            case 4:                
            case 5:                
            case 6:                
            case 7:
                coin = 30;
                break;
            case 8:                
            case 9:                
            case 10:                
            case 11:
                coin = 20;
                break;
            // i + 1 stays within 1 to 11 here, so the initial 10 is kept only if DEFAULT_MAX_RANK
            // grows.
            default:
                break;
            }
            sOfflineRankCoins.Add(coin);
        }
    }

    public void GlobalConfigInit(LoadGlobalConfigComplete loadGlobalConfigComplete)
    {
        // The callback is stored so retry can resend with it. The response arrives asynchronously
        // in onRequestFinishedDelegate.
        mLoadGlobalConfigComplete = loadGlobalConfigComplete;
        string path = string.Empty;
        string version = Application.version.ToString();
        path = string.Format(pathTemplate, version, "android");

        // A China build ignores the app version and reads one fixed file.
        if (ChinaPublish.IsChinaPublish)
            path = "http://jumpballconf.oss-cn-shenzhen.aliyuncs.com/chinapublish/android_conf.json";


        Debug.LogFormat("Url={0}", path);

       	HTTPRequest request = new HTTPRequest(new Uri(path), onRequestFinishedDelegate);

        // Connecting and the whole request are each capped at ten seconds. A timeout leaves the
        // request unfinished, which leads to the cache-or-retry path.
        request.ConnectTimeout = TimeSpan.FromSeconds(10);
        request.Timeout = TimeSpan.FromSeconds(10);
        request.Send();
    }

    void Awake()
    {
        // Set in Awake, which Unity runs before Start, so Instance is available early.
        Instance = this;
    }

    /// <summary>
    /// Requires globalConfig to be set and to contain upgrade.minimum_version. Every other key is
    /// optional and leaves its value untouched when absent.
    /// </summary>
    private void SetGlobalConfig()
    {
        upgradeMinimumVersion = globalConfig["upgrade"]["minimum_version"].ValueAsString();
        Version currentVersion = new Version(Application.version.ToString());
        // System.Version compares component by component as numbers. Current 1.2.0 against minimum
        // 1.10 is negative because 2 < 10, so the popup opens. A malformed string throws here,
        // before later keys are applied.
        Version minimumversion = new Version(upgradeMinimumVersion);

        int result = currentVersion.CompareTo(minimumversion);
        if (result < 0)
        {
            string upgradeInfo = globalConfig["upgrade"]["upgrade_info"].ValueAsString();
            upgradeUrl = globalConfig["upgrade"]["upgrade_url"].ValueAsString();
            // The completion callback is not invoked on this branch. The popup's action only opens
            // upgradeUrl.
            PopupsManager.Instance.OpenNewCanvasOneAlertPopup("Upgrade", upgradeInfo, openUpgradeUrl);
        }
        else
            mLoadGlobalConfigComplete();

        // The remaining keys are applied whether or not the upgrade popup was shown.
        IDictionary<string, JsonData> data= globalConfig.ValueAsObject();

        Debug.Log("asset_bundle_url judge");
        if (data.ContainsKey("asset_bundle_url"))
        {
            Debug.Log("asset_bundle_url");
            string bundleURL = data["asset_bundle_url"].ValueAsString();
            // The coroutine runs on this component, so it stops if this GameObject is destroyed.
            StartCoroutine(AssetLoader.Instance.GetAssetBundle(bundleURL));
        }

        if (data.ContainsKey("download_by_loading"))
        {
            Debug.Log ("download_by_loading");
            IList<JsonData> pathDataArray = data["download_by_loading"].ValueAsArray();
            foreach (JsonData localPathData in pathDataArray)
            {
                IDictionary<string, JsonData> param = localPathData.ValueAsObject();
                // An entry missing any of the three keys is skipped without a log.
                if (param.ContainsKey("url") && param.ContainsKey("version")
                    && param.ContainsKey("local_path"))
                {
                    string url = param["url"].ValueAsString();
                    int version = param["version"].ValueAsInt();
                    string localPath = param["local_path"].ValueAsString();
                    // Refuses paths that resolve outside persistentDataPath, such as ones climbing
                    // out with .. segments.
                    if (!IsInsidePersistentPath(localPath))
                    {
                        Debug.LogWarningFormat("Skipping download, local_path outside persistent path: {0}", localPath);
                        continue;
                    }
                    StartCoroutine(DownloadFiles.Instance.DownloadFileToPersistentPathByLoader(url, localPath, version));
                }
            }
        }
        if (data.ContainsKey("china"))
        {
            sEnableChinaRegion = data["china"].ValueAsBoolean();
        }
        //EndGame share url
        if (data.ContainsKey("endGameShareUrl"))
        {
            mEndGameShareUrl = data["endGameShareUrl"].ValueAsString();
        }
        // Config values overwrite the first slots in order, and values beyond DEFAULT_MAX_RANK are
        // appended. When fewer are given, the leftover slots repeat the last value. Example: [100,
        // 80, 70] gives 100, 80, then 70 for ranks 3 to 11. An empty array keeps the defaults.
        if (data.ContainsKey("offline_coins"))
        {
             IList<JsonData> offlineCoins = data["offline_coins"].ValueAsArray();
             int count = offlineCoins.Count;

             if (count > 0) {
                 
                 int i = 0;
                 int c = 0;

                 foreach(var offline in offlineCoins) {
                    c = offline.ValueAsInt();
                    // Assigning by index relies on Start having filled DEFAULT_MAX_RANK entries
                    // first.
                    if (i < DEFAULT_MAX_RANK) {
                        sOfflineRankCoins[i++] = c;
                    } else {
                        sOfflineRankCoins.Add(c);
                    }
                 }

                 // i equals count here, so filling starts at the first slot the config did not
                 // set.
                 if (count < DEFAULT_MAX_RANK) {
                     for (int j = i; j < sOfflineRankCoins.Count; ++j) {
                         sOfflineRankCoins[j] = c;
                     }
                 }
             }
        }

        // Each optional block has its own try, so a bad value there is discarded without stopping
        // later blocks.
        try
        {
            data = globalConfig.ValueAsObject();
            if (data.ContainsKey("feedback_url"))
            {
                feedbackUrl = data["feedback_url"].ValueAsString();
                Debug.LogFormat("feedbackUrl={0}", feedbackUrl);
            }
        }
        catch
        {
            
        }


        try
        {
            data = globalConfig.ValueAsObject();

            // An exception on one switch skips all the switches after it, and those keep their
            // previous values.
            if (data.ContainsKey("switch"))
            {
                IDictionary<string, JsonData> switchObj = data["switch"].ValueAsObject();

                if (switchObj.ContainsKey("rate"))
                {
                    // China builds ignore the rate switch entirely, leaving sEnableRate unchanged.
                    if(!ChinaPublish.IsChinaPublish)
                    {
                        bool enableRate = switchObj["rate"].ValueAsBoolean();
                        sEnableRate = enableRate;
                        UserManager.Instance.initCanShowRate();

                        if (enableRate)
                        {
                            // The rate box is created from rateBoxPrefab, kept across scene loads
                            // and activated.
                            GameObject obj = GameObject.Instantiate(rateBoxPrefab);
                            GameObject.DontDestroyOnLoad(obj);
                            obj.SetActive(true);
                            Debug.Log("评分云控开关：已打开");
                        }
                        else
                        {
                            Debug.Log("评分云控开关：已关闭");
                        }
                    }    
                }

                // Each load_asset_delay switch is copied into its static flag and logged. A
                // missing key keeps the flag as it was.
                if (switchObj.ContainsKey("load_asset_delay_audio"))
                {
                    bool enableAudioLoad = switchObj["load_asset_delay_audio"].ValueAsBoolean();
                    sEnableLoadAssetDelayAudio = enableAudioLoad;

                    if (sEnableLoadAssetDelayAudio)
                    {
                        Debug.Log("延迟加载云控Audio开关：已打开");
                    }
                    else
                    {
                        Debug.Log("延迟加载云控Audio开关：已关闭");
                    }
                }

                if (switchObj.ContainsKey("load_asset_delay_sprite"))
                {
                    bool enable = switchObj["load_asset_delay_sprite"].ValueAsBoolean();
                    sEnableLoadAssetDelayUISprite = enable;

                    if (sEnableLoadAssetDelayUISprite)
                    {
                        Debug.Log("延迟加载云控Sprite开关：已打开");
                    }
                    else
                    {
                        Debug.Log("延迟加载云控Sprite开关：已关闭");
                    }
                }

                if (switchObj.ContainsKey("load_asset_delay_texture"))
                {
                    bool enable = switchObj["load_asset_delay_texture"].ValueAsBoolean();
                    sEnableLoadAssetDelayTexture = enable;

                    if (sEnableLoadAssetDelayTexture)
                    {
                        Debug.Log("延迟加载云控Texture开关：已打开");
                    }
                    else
                    {
                        Debug.Log("延迟加载云控Texture开关：已关闭");
                    }
                }

                if (switchObj.ContainsKey("load_asset_delay_prefab"))
                {
                    bool enable = switchObj["load_asset_delay_prefab"].ValueAsBoolean();
                    sEnableLoadAssetDelayPrefab = enable;

                    if (sEnableLoadAssetDelayPrefab)
                    {
                        Debug.Log("延迟加载云控Prefab开关：已打开");
                    }
                    else
                    {
                        Debug.Log("延迟加载云控Prefab开关：已关闭");
                    }
                }
            }
        }
        catch
        {
            
        }
    }


    /// <summary>
    /// Handles three outcomes: the request did not finish (error, timeout or abort), it finished
    /// with a success status, or it finished with another status. Only a successful response is
    /// cached under GLOBAL_CONFIG, and both failure outcomes fall back to that cache.
    /// </summary>
    private void onRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (originalRequest.State != HTTPRequestStates.Finished)
        {
            Debug.LogWarningFormat("Request Error");

            string globalConfigs = PlayerPrefs.GetString("GLOBAL_CONFIG", string.Empty);
            
            if (globalConfigs != string.Empty)
            {
                globalConfig = JsonMapper.ToObject(globalConfigs);
                SetGlobalConfig();
            }
            else
            {
                // With nothing cached, the request is sent again at once, so this repeats until a
                // response succeeds.
                retry();
            }                     
        }
        else if (response != null && response.IsSuccess)
        {
            Debug.LogFormat(
             "Global Request Request Finished, response.StatusCode={0},{1}, originalRequest.Path={2}",
             response.StatusCode, response.DataAsText, originalRequest.Uri.AbsolutePath);

            globalConfig = JsonMapper.ToObject(response.DataAsText);
            // Keeps the raw text so a later launch that cannot reach the server can still apply
            // it.
            PlayerPrefs.SetString("GLOBAL_CONFIG", response.DataAsText);
            SetGlobalConfig();
        }
        else
        {
            Debug.LogWarningFormat(
             "response.StatusCode={0},{1}, originalRequest.Path={2}",
             response.StatusCode, response.DataAsText, originalRequest.Uri.AbsolutePath);

            string globalConfigs = PlayerPrefs.GetString("GLOBAL_CONFIG", string.Empty);
            if (globalConfigs != string.Empty)
            {
                
                globalConfig = JsonMapper.ToObject(globalConfigs);
                SetGlobalConfig();
            }
            else
            {
                retry();
            }                      
        }
    }

    /// <summary>
    /// Reuses the stored callback. No delay or attempt limit is applied.
    /// </summary>
    private void retry()
    {
        GlobalConfigInit(mLoadGlobalConfigComplete);
    }

    /// <summary>
    /// True only when localPath, taken relative to persistentDataPath, resolves to a location under
    /// it. Null, or a path GetFullPath rejects, gives false.
    /// </summary>
    private static bool IsInsidePersistentPath(string localPath)
    {
        if (localPath == null)
            return false;
        try
        {
            // The trailing separator stops a sibling folder whose name merely begins with the base
            // folder's name from passing the prefix check.
            string basePath = Path.GetFullPath(Application.persistentDataPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Leading slashes are trimmed so Path.Combine does not treat localPath as rooted and
            // discard the base. GetFullPath then resolves .. segments, so ../other lands outside
            // and fails.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, localPath.TrimStart('/', '\\')));
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void openUpgradeUrl()
    {
        // upgradeUrl is set just before the upgrade popup opens, so it holds the configured link
        // when the popup calls this.
        Application.OpenURL(upgradeUrl);
    }

    /// <summary>
    /// Null until a config has been applied.
    /// </summary>
    public static string UpgradeMinimumVersion
    {
        get
        {
            return upgradeMinimumVersion;
        }
    }

    /// <summary>
    /// Null until a fresh or cached config has been parsed.
    /// </summary>
    public static JsonData GlobalConfig
    {
        get
        {
            return globalConfig;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
