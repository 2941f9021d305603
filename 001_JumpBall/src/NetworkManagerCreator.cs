/*
 * Creates the app's persistent manager objects once per process. The first NetworkManagerCreator
 * to run Awake becomes Instance and sets a static flag. It then instantiates each assigned prefab
 * and marks it DontDestroyOnLoad, so the objects survive scene changes. Later creators find the
 * flag set and create nothing. OnChangePopupsManager swaps the popups manager between two prefabs
 * whenever GameUtils.UIVersion changes.
 */
using UnityEngine;
using com.talrevex.mekuru;

public class NetworkManagerCreator : MonoBehaviour
{
    public GameObject networkManager;
    public GameObject AudioManager;
	public GameObject iBeaconPrefab;
    public GameObject UserManager;
    public GameObject i18nPrefab;
    public GameObject GlobalConfigManagerPrefab;
    public GameObject LangControllerPrefab;
    public GameObject PopupsManagerSpringPrefab;
    public GameObject PopupsManagerPrefab;
    public GameObject ActiveWindowManagerPrefab;
    public GameObject UnityDeeplinksPrefab;
    public GameObject AssetLoaderPrefab;
    public GameObject DownloadFilesPrefab;
    public GameObject ChinaPublish;

    private static NetworkManagerCreator instance = null;
    public static NetworkManagerCreator Instance {
        get { return instance; }
    }

    /// <summary>
    /// The flag is static, so it persists across scene loads. Only the first creator ever
    /// initialises, even if more copies of this component are loaded later.
    /// </summary>
    private static bool isGlobalInit = false;

    private GameObject clone;
    private GameObject audioManager;
	private GameObject iBeacon;
    private GameObject userManager;
    private GameObject i18n;
    private GameObject globalConfigManager;
    private GameObject langController;
    private GameObject popupsManager;
    private GameObject activeWindowManager;
    private GameObject unityDeeplinks;
    private GameObject assetLoader;
    private GameObject downloadFiles;
    private GameObject chinaPublish;

    private IAPButtonStoreManager iapButtonStoreManager;

    /// <summary>
    /// Holds the UIVersion that the current popups manager was built for. It starts empty, so the
    /// first call with a recognised version always builds one.
    /// </summary>
    private string popupsManagerType = string.Empty;

    public void OnChangePopupsManager()
    {
        // Compares the cached version string, not the prefab. For example, a switch from "global"
        // to "unspecial" still destroys and recreates the same PopupsManagerPrefab.
        if (GameUtils.UIVersion == popupsManagerType)
        {
            return;
        }

        // Any UIVersion other than these three values leaves the existing popups manager and the
        // cached type unchanged.
        if (GameUtils.UIVersion == "global" || GameUtils.UIVersion == "unspecial")
        {
            if (null != popupsManager)
            {
                GameObject.Destroy(popupsManager);
                // Unity's Destroy takes effect later in the frame. Clearing the static reference
                // here stops callers from reaching the old manager in the meantime.
                PopupsManager.Instance = null;
            }
            popupsManager = GameObject.Instantiate(PopupsManagerPrefab) as GameObject;
            DontDestroyOnLoad(popupsManager);

            popupsManagerType = GameUtils.UIVersion;
        } else if (GameUtils.UIVersion == "spring")
        {
            if (null != popupsManager)
            {
                GameObject.Destroy(popupsManager);
                PopupsManager.Instance = null;
            }
            popupsManager = GameObject.Instantiate(PopupsManagerSpringPrefab) as GameObject;
            DontDestroyOnLoad(popupsManager);

            popupsManagerType = GameUtils.UIVersion;
        }
    }

    void Awake()
    {
        if (!isGlobalInit) {
            instance = this;
            isGlobalInit = true;
            this.iapButtonStoreManager = IAPButtonStoreManager.Instance;
            // Instantiate runs each new object's Awake immediately. Objects created later in this
            // sequence can therefore find earlier ones during their own Awake, and reordering
            // these lines can change what is available.
            unityDeeplinks = GameObject.Instantiate(UnityDeeplinksPrefab) as GameObject;
            DontDestroyOnLoad(unityDeeplinks);

            i18n = GameObject.Instantiate(i18nPrefab) as GameObject;
            DontDestroyOnLoad (i18n);

            clone = GameObject.Instantiate (networkManager) as GameObject;
            DontDestroyOnLoad (clone);

            // The iBeacon object is created only when local multiplayer is available, matching the
            // checks inside IBeaconManager.
            if (GameUtils.IsLocalMultiPlayAvaiable())
            {
	            iBeacon = GameObject.Instantiate (iBeaconPrefab) as GameObject;
	            DontDestroyOnLoad (iBeacon);
	        }
            
            userManager = GameObject.Instantiate(this.UserManager) as GameObject;
            DontDestroyOnLoad(userManager);

            globalConfigManager = GameObject.Instantiate(GlobalConfigManagerPrefab) as GameObject;
            DontDestroyOnLoad(globalConfigManager);

            langController = GameObject.Instantiate(LangControllerPrefab) as GameObject;
            DontDestroyOnLoad(langController);

            activeWindowManager = GameObject.Instantiate(ActiveWindowManagerPrefab) as GameObject;
            DontDestroyOnLoad(activeWindowManager);

            DontDestroyOnLoad(popupsManager);

            assetLoader = GameObject.Instantiate(AssetLoaderPrefab) as GameObject;
            DontDestroyOnLoad(assetLoader);

            downloadFiles = GameObject.Instantiate(DownloadFilesPrefab) as GameObject;
            DontDestroyOnLoad(downloadFiles);

            chinaPublish = GameObject.Instantiate(this.ChinaPublish) as GameObject;
            DontDestroyOnLoad(chinaPublish);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
