/*
 * Loads the game's asset bundles at startup and serves their audio clips, sprites, textures,
 * prefabs and map text assets by name. GetAssetBundle is the coroutine that drives the load. It
 * waits for the UI version, initialises the bundle manager and reads the language and word-list
 * text assets. It then polls until four bundles are loaded, sorts their asset paths by extension
 * and folder, and fills per-type dictionaries through GetAllAssetBundle. The Get lookups read
 * those dictionaries or, when a GlobalConfigManager delay flag is set for that type, load straight
 * from the kept bundle, so they need GetAssetBundle to have passed its polling loop.
 * Loading-screen progress is recomputed every frame in Update and reported through LoadingManager
 * register and complete pairs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using AssetBundles;
using Honeti;
using com.talrevex.mekuru;
using JumpBall.Master;

public class AssetLoader : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the AssetLoader that woke last; Instance returns null until some AssetLoader
    /// has woken.
    /// </summary>
    private static AssetLoader instance = null;   //  创建实例
    public static AssetLoader Instance
    {
        get
        {
            return instance;
        }
    }
    public delegate void GetResourceTextAssetDelegate(TextAsset textAsset);
    public GameObject AudioManagerPrefab;      // Audio manager prefab, instantiated after the bundles are loaded.
    private GameObject audioManager;

    /// <summary>
    /// Weighted load progress, written every frame by Update.
    /// </summary>
    public float progress;

    /// <summary>
    /// Set by GetAssetBundle just before it starts waiting for the UI version.
    /// </summary>
    private DateTime now;

    //-----------------AssetBundle
    private LoadedAssetBundle assetBundleAudio;     //声音
    private LoadedAssetBundle assetBundleUISprite;     //预制和图片
    private LoadedAssetBundle assetBundleTexture;      //图片
    private LoadedAssetBundle assetBundleMapInfo;      //动态地图
    /// <summary>
    /// Word list read from the text bundle and passed to PingBi.InitWordList.
    /// </summary>
    private TextAsset pingbi;
    public TextAsset langFile;
    /// <summary>
    /// Output slot of GetResourceTextAsset. Each call overwrites it, so a caller copies it out
    /// before the next load.
    /// </summary>
    public TextAsset tmpTextAsset;
    /// <summary>
    /// Each GetResource*Asset coroutine bumps its counter once per finished request, whether or not
    /// the asset was found.
    /// </summary>
    [NonSerialized] private int audioSourceCompleteCount;
    [NonSerialized] private int spriteCompleteCount;
    [NonSerialized] private int textureCompleteCount;
    [NonSerialized] private int prefabCompleteCount;

    #region 协程池
    /// <summary>
    /// Cap on how many coroutines StartCoroutinePool will hold in coroutineHashSet.
    /// </summary>
    public int maxCoroutine = 15;
    private Queue<IEnumerator> iEnumeratorQueue = new Queue<IEnumerator>();
    private HashSet<Coroutine> coroutineHashSet = new HashSet<Coroutine>();
    /// <summary>
    /// This only queues the work; nothing runs until StartCoroutinePool dequeues it.
    /// </summary>
    public void pushCoroutine(IEnumerator iEnumerator)
    {
        iEnumeratorQueue.Enqueue(iEnumerator);
    }
    /// <summary>
    /// Loops for ever. While coroutineHashSet holds fewer than maxCoroutine entries, it starts the
    /// next queued coroutine without yielding, so a backlog drains within one frame up to the cap.
    /// Only a pass that starts nothing waits 0.1 s.
    /// </summary>
    IEnumerator StartCoroutinePool()
    {
        while (true)
        {
            bool isEnqueue = false;
            if (coroutineHashSet.Count < maxCoroutine && iEnumeratorQueue.Count > 0)
            {
                IEnumerator iEnumerator = iEnumeratorQueue.Dequeue();
                coroutineHashSet.Add(StartCoroutine(iEnumerator));
                isEnqueue = true;
            }
            if (!isEnqueue)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
    #endregion
    //-----------------SimulatedAssetBundle
    public bool isSimulateAssetBundle = true;
    /// <summary>
    /// Bundle names passed to AssetBundleManager. GetAssetBundle replaces bundleNameAudio once the
    /// UI version is known, so Update reads the initial name until then.
    /// </summary>
    private string bundleNameAudio = "audio";
    private string bundleNameUISprite = "uisprites";
    private string bundleNameTexture = "texture";
    private string bundleNameMapInfo = "mapinfo";
    private string bundleNameText = "async_asset";
    /// <summary>
    /// Per-type caches filled by GetAllAssetBundle and the GetResource*Asset coroutines. Audio
    /// clips and prefabs are keyed by bare file name, the others by asset path without extension.
    /// Assigning through the indexer means a later asset with the same key replaces an earlier one.
    /// </summary>
    private Dictionary<string, AudioClip> audioClipDic = new Dictionary<string, AudioClip>();
    private Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();
    private Dictionary<string, TextAsset> textassetDic = new Dictionary<string, TextAsset>();
    private Dictionary<string, Texture> textureDic = new Dictionary<string, Texture>();
    private Dictionary<string, GameObject> prefabDic = new Dictionary<string, GameObject>();
    /// <summary>
    /// Substrings matched against each non-prefab asset path in the UI bundle. The sprite list is
    /// tried before the texture list, and a path that matches neither is logged and skipped.
    /// </summary>
    public string[] spriteContaintsPath = new string[] { "uisprites/crown/", "uisprites/skins/skin", "uisprites/item/", "uisprites/tiles/", "uisprites/skills/", "uisprites/useitem/", "uisprites/skins/mask" };
    public string[] textureContaintsPath = new string[] { "uisprites/skins/gameskin/", "uisprites/tileskins/" };

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        // Registered here and completed at the end of GetAssetBundle, so the loading screen counts
        // the UI bundle as pending for the whole load.
        LoadingManager.Instance.LoadingRegister("AssetBundle", bundleNameUISprite);
    }

    void Update()
    {
        // Audio counts 30% and UI 70%: audio at 1.0 and UI at 0.5 give 0.3 + 0.35 = 0.65.
        float audioProgress = AssetBundleManager.GetProgress(bundleNameAudio);
        float uiProgress = AssetBundleManager.GetProgress(bundleNameUISprite);
        progress = audioProgress * 0.3f + uiProgress * 0.7f;
    }
    /// <summary>
    /// Loads every asset of type T from the bundle, then loads each name in objNames from the
    /// bundle by that name and stores the asset under it. A count mismatch throws and stops the
    /// calling load chain.
    /// </summary>
    public IEnumerator GetAllAssetBundle<T>(LoadedAssetBundle loadedAssetBundle, List<string> objNames, Dictionary<string, T> dic) where T : class
    {
        DebugTime(string.Format("({0}):1", typeof(T)));

        // allAssets is used only to learn how many assets of type T the bundle holds. The stored
        // assets come from loading each name in objNames.
        AssetBundleRequest request = loadedAssetBundle.m_AssetBundle.LoadAllAssetsAsync<T>();
        yield return request;

        DebugTime(string.Format("({0}):2", typeof(T)));
        UnityEngine.Object[] objs = request.allAssets;
        if (objNames.Count != objs.Length)
        {
            Debug.LogError(string.Format("objNamesCount:{0}, objs.Length:{1}", objNames.Count, objs.Length));
			throw new System.Exception(string.Format("objNamesCount:{0}, objs.Length:{1}", objNames.Count, objs.Length));
        }
        DebugTime(string.Format("({0}):3", typeof(T)));
        for (int i = 0; i < objs.Length; ++i)
        {
            string objName = objNames[i];
            // Each asset is paired by its name, not by the order of allAssets, so every entry is
            // the asset loaded under that exact path. A name that does not resolve to T is stored
            // as null.
            UnityEngine.Object obj = loadedAssetBundle.m_AssetBundle.LoadAsset(objName, typeof(T));
            T t = obj as T;
            // Keys must match the getters. Clips and prefabs use the bare file name
            // (assets/assetbundle/audio/jump.mp3 gives jump). Everything else keeps the path minus
            // its extension (assets/assetbundle/uisprites/item/coin).
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(AudioClip))
            {
                dic[GetFileNamePrefix(objName)] = t;
            }
            else
            {
                dic[GetFileNamePrefixFull(objName)] = t;
            }
        }

        DebugTime(string.Format("({0}):4", typeof(T)));
    }


    public void GetAssetBundleThread()
    {

    }

    private void DebugTime(string str)
    {
    }

    public IEnumerator GetAssetBundle(string assetBundleUrl)
    {
        if (ChinaPublish.IsChinaPublish)
        {
            assetBundleUrl = "http://assets.example/TEST_AssetsBundles_chinapublish/";
        }

        // Lowers the priority of Unity's background loading while this coroutine pulls bundles.
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        // The region is set only when the uServerAddressSet preference is 1. STATE_SERVER gives
        // China, and STATE_SERVER_GLOBAL with a Chinese system language gives
        // GreaterChinaOutsideMainland. Every other state, including the -1 default, gives Global.
        int serverState = PlayerPrefs.GetInt("SERVER_SELECTION_STATE", -1);
        if (PlayerPrefs.GetInt("uServerAddressSet", -1) == 1)
        {
            if (serverState == (int)FrontState.STATE_SERVER)
            {
                GameUtils.UserRegion = GameUtils.UserRegionEnum.China;
            }
            else
            {
                if (serverState == (int)FrontState.STATE_SERVER_GLOBAL && (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional))
                {
                    GameUtils.UserRegion = GameUtils.UserRegionEnum.GreaterChinaOutsideMainland;
                }
                else
                {
                    GameUtils.UserRegion = GameUtils.UserRegionEnum.Global;
                }
            }
        }

        now = System.DateTime.Now;

        //wait for get UI version
        WaitForSeconds waitForSeconds1ms = new WaitForSeconds(0.1f);
        // Blocks until something else replaces the UIVersion placeholder, because the audio bundle
        // name chosen next depends on it. The same 0.1 s wait object is reused for every poll.
        while (GameUtils.UIVersion == "unspecial")
        {
            yield return waitForSeconds1ms;
        }

        if (GameUtils.UIVersion == "spring")
        {
            bundleNameAudio = "bundleloading";
        }
        else
        {
            bundleNameAudio = "bundleloading_global";
        }

        // LoadingManagerFill is optional; every update to it is guarded by a null check.
        if (null != LoadingManagerFill.Instance)
        {
            LoadingManagerFill.Instance.UpdateTheme();
            LoadingManagerFill.Instance.UpdateLoadingDescKey("LOAD_DOWNLOAD");
        }

        if (GameUtils.SceneLoaderLocalDownloadMode)
        {
            // 优先从串口直连下载AB包，等待GlobalConfigManager把配置读取之后重置.
            assetBundleUrl = "http://127.0.0.1:7888/";
        }


        // This register and complete pair brackets only the manifest initialisation.
        LoadingManager.Instance.LoadingRegister("AssetBundle", "AssetBundle");
        yield return Initialize(assetBundleUrl);
        DebugTime("1");
        LoadingManager.Instance.LoadingComplete("AssetBundle", "AssetBundle");

        // Each text load writes tmpTextAsset, so it is copied into langFile or pingbi right after
        // the matching call and before the next one.
        yield return GetResourceTextAsset(bundleNameText, "langFile");
        langFile = tmpTextAsset;
        DebugTime("2");
        yield return GetResourceTextAsset(bundleNameText, "pingbi");
        pingbi = tmpTextAsset;
        DebugTime("2.5");
        PingBi.InitWordList(pingbi);

        // The language file is applied only when an I18N component is found in the scene.
        if (null != UnityEngine.Object.FindObjectOfType<Honeti.I18N>())
        {
            Honeti.I18N.instance._languageFile = langFile;
            Honeti.I18N.instance.init();
        }
        DebugTime("3");



        // Reset before the bundle loads start; only GetResourceAudioAsset raises this count.
        audioSourceCompleteCount = 0;
        // All four bundle loads are requested back to back before the polling loop checks any of
        // them.
        AssetBundleManager.LoadAssetBundle(bundleNameAudio, false);
        DebugTime("4");
        AssetBundleManager.LoadAssetBundle(bundleNameTexture, false);
        DebugTime("5");

        AssetBundleManager.LoadAssetBundle(bundleNameUISprite, false);
        DebugTime("6");


        AssetBundleManager.LoadAssetBundle(bundleNameMapInfo, false);
        string error = string.Empty;
		// Polls every 0.2 s until all four bundles report loaded. A bundle that failed logs its
		// error and is asked for again.
		while (true) {
			assetBundleAudio = AssetBundleManager.GetLoadedAssetBundle (bundleNameAudio, out error);
			if (error != null) {
				Debug.LogError (error);
				AssetBundleManager.LoadAssetBundle (bundleNameAudio, false);
			}

			assetBundleUISprite = AssetBundleManager.GetLoadedAssetBundle (bundleNameUISprite, out error);
			if (error != null) {
				Debug.LogError (error);
				AssetBundleManager.LoadAssetBundle (bundleNameUISprite, false);
			}

			assetBundleTexture = AssetBundleManager.GetLoadedAssetBundle (bundleNameTexture, out error);
			if (error != null) {
				Debug.LogError (error);
				AssetBundleManager.LoadAssetBundle (bundleNameTexture, false);
			}

            assetBundleMapInfo = AssetBundleManager.GetLoadedAssetBundle(bundleNameMapInfo, out error);
            if (error != null)
            {
                Debug.LogError(error);
                AssetBundleManager.LoadAssetBundle(bundleNameMapInfo, false);
            }

            // All four references come from the same pass, so the loop ends only on a pass where
            // every bundle reports loaded.
            if (assetBundleAudio != null && assetBundleUISprite != null && assetBundleTexture != null && assetBundleMapInfo != null)
                break;

			yield return new WaitForSeconds (0.2f);
		}

        DebugTime("7");

        //查询Audio
        string[] bundleNames = assetBundleAudio.m_AssetBundle.GetAllAssetNames();
        List<string> bundleAudioNames = new List<string>();
        foreach (string name in bundleNames)
        {
            string[] names = name.Split('.');
            string fileFormat = names[names.Length - 1];
            if (fileFormat == "mp3" || fileFormat == "wav") // 有些文件，2.1里是mp3,但是3.0是wav
            {
                bundleAudioNames.Add(name);
            }
        }

        //查询mapInfo  动态地图
        string[] bundleMapInfoNames = assetBundleMapInfo.m_AssetBundle.GetAllAssetNames();
        List<string> bundleMapInfoNamesList = new List<string>();
        foreach (string name in bundleMapInfoNames)
        {
            bundleMapInfoNamesList.Add(name);
        }
        DebugTime("8");


        //查询Texture
        List<string> bundleTextureNames = new List<string>();
        string[] bundleTextureNamesArr = assetBundleTexture.m_AssetBundle.GetAllAssetNames();
        foreach (string name in bundleTextureNamesArr)
        {
            bundleTextureNames.Add(name);
        }

        //查询UISprite
        string[] bundleUISpriteNames = assetBundleUISprite.m_AssetBundle.GetAllAssetNames();
        List<string> bundlePrefabNames = new List<string>();
        List<string> bundleSpriteNames = new List<string>();
        // UI bundle paths are split three ways: .prefab by extension, then sprite or texture by
        // folder substring. Texture-folder entries are skipped and never reach a dictionary. For
        // example, assets/assetbundle/uisprites/item/coin.png contains uisprites/item/ and becomes
        // a sprite.
        foreach (string name in bundleUISpriteNames)
        {
            string[] names = name.Split('.');
            string fileFormat = names[names.Length - 1];
            if (fileFormat == "prefab")
            {
                bundlePrefabNames.Add(name);
            }
            else
            {
                string fileType = string.Empty;
                foreach (string path in spriteContaintsPath)
                {
                    if (name.IndexOf(path) >= 0)
                    {
                        fileType = "sprite";
                        break;
                    }
                }
                if (fileType == string.Empty)
                {
                    foreach (string path in textureContaintsPath)
                    {
                        if (name.IndexOf(path) >= 0)
                        {
                            fileType = "texture";
                            break;
                        }
                    }
                }

                if (fileType == string.Empty)
                {
                    Debug.LogErrorFormat("Cannot find file type:{0}", name);
                    continue;
                }
                else
                {
                    if (fileType == "texture")
                    {
                        continue;
                    }
                    else if (fileType == "sprite")
                    {
                        bundleSpriteNames.Add(name);
                    }
                }
            }
        }

        if (null != LoadingManagerFill.Instance)
        {
            LoadingManagerFill.Instance.UpdateLoadingDescKey("LOAD_EXTRACTION");
        }

        // Each bulk load is skipped when its GlobalConfigManager delay flag is set, and the
        // matching getter then loads from the bundle on every call. The loads run one after
        // another, and a count mismatch in any of them throws and ends this coroutine.
        if (!GlobalConfigManager.sEnableLoadAssetDelayAudio)
        {
            DebugTime("9");
            yield return GetAllAssetBundle<AudioClip>(assetBundleAudio, bundleAudioNames, audioClipDic);
        }

        if (!GlobalConfigManager.sEnableLoadAssetDelayPrefab)
        {
            DebugTime("10");
            yield return GetAllAssetBundle<GameObject>(assetBundleUISprite, bundlePrefabNames, prefabDic);
        }
        
        if (!GlobalConfigManager.sEnableLoadAssetDelayUISprite)
        {
            DebugTime("11");
            yield return GetAllAssetBundle<Sprite>(assetBundleUISprite, bundleSpriteNames, spriteDic);
        }

        if (!GlobalConfigManager.sEnableLoadAssetDelayTexture)
        {
            DebugTime("12");
            yield return GetAllAssetBundle<Texture>(assetBundleTexture, bundleTextureNames, textureDic);
            DebugTime("13");
        }

        DebugTime("14");
        // Instantiated after the audio clips are in place. DontDestroyOnLoad keeps it alive
        // through the scene loads that follow.
        if (null != AudioManagerPrefab)
        {
            audioManager = GameObject.Instantiate(AudioManagerPrefab);
            GameObject.DontDestroyOnLoad(audioManager);
        }
        // Map text assets are loaded whatever the delay flags say, keyed by path without
        // extension, and handed to DynamicInfoUtility.Init.
        yield return GetAllAssetBundle<TextAsset>(assetBundleMapInfo, bundleMapInfoNamesList, textassetDic);

        DynamicInfoUtility.Init(textassetDic);
        DebugTime("14");
        // Frees assets that nothing references any more; anything held in the dictionaries stays
        // referenced.
        UnloadUnusedAssets();

        // Closes the bundleNameUISprite entry opened in Start, together with the audio bundle
        // entry.
        LoadingManager.Instance.LoadingComplete("AssetBundle", bundleNameAudio);
        LoadingManager.Instance.LoadingComplete("AssetBundle", bundleNameUISprite);

        if (LoadingManagerFill.Instance != null)
        {
            LoadingManagerFill.Instance.UpdateLoadingDescKey("LOAD_SCENE");
        }

        DebugTime("15");
    }

    public void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Sets the active variant list to the current UI version before asking for the level, then
    /// waits on the load operation. A null operation ends the coroutine without loading.
    /// </summary>
    public IEnumerator LoadSceneFromAssetBundle(string asstName, string levelName, bool isAdditive = false)
    {
        AssetBundleManager.ActiveVariants = new string[] { GameUtils.UIVersion };
        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(asstName, levelName, isAdditive);
        if (request == null)
            yield break;
        yield return StartCoroutine(request);

        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
    }

    public IEnumerator LoadArvin()
    {
        // Loads non-additively, so the current scene is replaced.
        var task1 = LoadSceneFromAssetBundle("scenearvin", "Arvin", false);
        yield return StartCoroutine(task1);
    }

    public IEnumerator LoadCartoonMenu()
    {
        // Loads additively, on top of the scenes already open.
        var task1 = LoadSceneFromAssetBundle("scenecartoonmenu", "CartoonMenu", true);
        yield return StartCoroutine(task1);
    }

    // Initialize the downloading url and AssetBundleManifest object.
    public IEnumerator Initialize(string assetBundleUrl)
    {
        // In simulate mode the passed URL is ignored and a fixed local source is used instead.
        if (isSimulateAssetBundle)
        {
            AssetBundleManager.SetSourceAssetBundleURL("http://127.0.0.1:7888/");
        }
        else
        {
            AssetBundleManager.SetSourceAssetBundleURL(assetBundleUrl);
        }
        // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
        var request = AssetBundleManager.Initialize();
        // A null request means there is nothing to wait for, and the coroutine ends at once.
        if (request != null)
            yield return StartCoroutine(request);
    }

    /// <summary>
    /// Returns its result through tmpTextAsset. The LoadingManager key is the bundle and asset name
    /// joined by an underscore, such as async_asset_langFile. When no request is created, it exits
    /// before LoadingComplete and tmpTextAsset keeps its previous value.
    /// </summary>
    public IEnumerator GetResourceTextAsset(string assetBundleName, string assetName)
    {
        LoadingManager.Instance.LoadingRegister("AssetBundle", assetBundleName + "_" + assetName);

        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(TextAsset));
        if (request == null)
            yield break;
        yield return StartCoroutine(request);
        tmpTextAsset = request.GetAsset<TextAsset>();
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (tmpTextAsset == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

        LoadingManager.Instance.LoadingComplete("AssetBundle", assetBundleName + "_" + assetName);
    }

    /// <summary>
    /// Strips the extension after the last dot, then every folder:
    /// assets/assetbundle/audio/jump.mp3 gives jump. A name with no dot keeps its whole last
    /// segment.
    /// </summary>
    private string GetFileNamePrefix(string filename)
    {
        int indexSuffix = filename.LastIndexOf('.');
        string pretemp = filename;
        if (indexSuffix != -1)
            pretemp = filename.Substring(0, indexSuffix);
        string[] pretemps = pretemp.Split('/');
        string result = pretemps[pretemps.Length - 1];
        return pretemps[pretemps.Length - 1];
    }

    /// <summary>
    /// Strips only the extension after the last dot and keeps the folders:
    /// assets/assetbundle/uisprites/item/coin.png gives assets/assetbundle/uisprites/item/coin.
    /// </summary>
    private string GetFileNamePrefixFull(string filename)
    {
        int indexSuffix = filename.LastIndexOf('.');
        string pretemp = filename;
        if (indexSuffix != -1)
            pretemp = filename.Substring(0, indexSuffix);
        string result = pretemp;
        return result;
    }

    /// <summary>
    /// Single-asset load into the same spriteDic as the bulk load, keyed by full path without
    /// extension. A missing asset is logged but still counted in spriteCompleteCount.
    /// </summary>
    public IEnumerator GetResourceSpriteAsset(string assetBundleName, string assetName)
    {
        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Sprite));
        if (request == null)
            yield break;
        // A request that has already finished is read at once instead of being run as a coroutine.
        if (request.IsDone())
        {

        }
        else
        {
            yield return StartCoroutine(request);
        }

        Sprite mySprite = request.GetAsset<Sprite>();
        if (null != mySprite)
        {
            spriteDic[GetFileNamePrefixFull(assetName)] = mySprite;
        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (mySprite == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

        spriteCompleteCount++;
    }

    /// <summary>
    /// Same flow as GetResourceSpriteAsset but for textures, and it also completes the
    /// LoadingManager entry named by assetName.
    /// </summary>
    public IEnumerator GetResourceTextureAsset(string assetBundleName, string assetName)
    {


        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Texture));
        if (request == null)
            yield break;
        if (request.IsDone())
        {

        }
        else
        {
            yield return StartCoroutine(request);
        }

        Texture myTexture = request.GetAsset<Texture>();
        if (null != myTexture)
        {
            textureDic[GetFileNamePrefixFull(assetName)] = myTexture;
        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (myTexture == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

        textureCompleteCount++;
        LoadingManager.Instance.LoadingComplete("AssetBundle", assetName);
    }

    //资源展开
    public IEnumerator GetResourceAudioAsset(string assetBundleName, string assetName)
    {



        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(AudioClip));
        if (request == null)
            yield break;
        if (request.IsDone())
        {

        }
        else
        {
            yield return StartCoroutine(request);
        }

        AudioClip audioClip = request.GetAsset<AudioClip>();
        if (null != audioClip)
        {
            audioClipDic[GetFileNamePrefix(assetName)] = audioClip;
        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (audioClip == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

        audioSourceCompleteCount++;
        LoadingManager.Instance.LoadingComplete("AssetBundle", assetName);
    }
    /// <summary>
    /// Prefabs are keyed by bare file name, matching the bulk load and GetPrefab.
    /// </summary>
    public IEnumerator GetResourcePrefabAsset(string assetBundleName, string assetName)
    {



        float startTime = Time.realtimeSinceStartup;

        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
        if (request == null)
            yield break;
        if (request.IsDone())
        {

        }
        else
        {
            yield return StartCoroutine(request);
        }

        GameObject prefab = request.GetAsset<GameObject>();
        if (null != prefab)
        {
            prefabDic[GetFileNamePrefix(assetName)] = prefab;
        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(assetName + (prefab == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");

        prefabCompleteCount++;
        LoadingManager.Instance.LoadingComplete("AssetBundle", assetName);
    }

    /// <summary>
    /// With bulk loading, the key is the bare file name. With the delay flag set, keyName goes to
    /// LoadAsset unchanged, which needs the UI bundle to be loaded already.
    /// </summary>
    public GameObject GetPrefab(string keyName)
    {
        if (!GlobalConfigManager.sEnableLoadAssetDelayPrefab)
        {
            if (prefabDic.ContainsKey(keyName))
            {
                return prefabDic[keyName];
            }
            else
            {
                Debug.LogError("Cannot find GetTexture source:" + keyName);
            }
            return null;
        }
        else { 
            GameObject ret = assetBundleUISprite.m_AssetBundle.LoadAsset<GameObject>(keyName);

            if (ret == null)
            {
                Debug.LogError("Cannot find prefab:" + keyName);
            }

            return ret;
        }
    }

    /// <summary>
    /// With bulk loading, the key is lower-cased and prefixed to match the stored paths:
    /// UISprites/Tiles/grass becomes assets/assetbundle/uisprites/tiles/grass. With the delay flag
    /// set, it tries the .png path and then the .jpg path, warning after the first miss and logging
    /// an error after the second.
    /// </summary>
    public Texture GetTexture(string keyName)
    {
        if (!GlobalConfigManager.sEnableLoadAssetDelayTexture)
        {
            keyName = "assets/assetbundle/" + keyName.ToLower();
            if (textureDic.ContainsKey(keyName))
            {
                return textureDic[keyName];
            }
            else
            {
                Debug.LogError("Cannot find GetTexture source:" + keyName);
            }
            return null;
        }
        else
        {
            string realkeyName = "Assets/AssetBundle/" + keyName + ".png";
            Texture ret = assetBundleTexture.m_AssetBundle.LoadAsset<Texture>(realkeyName);

            if (ret == null)
            {
                Debug.LogWarning("Cannot find Texture:" + realkeyName);
                realkeyName = "Assets/AssetBundle/" + keyName + ".jpg";
                ret = assetBundleTexture.m_AssetBundle.LoadAsset<Texture>(realkeyName);

                if (ret == null)
                {
                    Debug.LogError("Cannot find Texture:" + realkeyName);
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Uses the same key rules and the same png-then-jpg fallback as GetTexture, against the UI
    /// bundle.
    /// </summary>
    public Sprite GetSprite(string keyName)
    {
        if (!GlobalConfigManager.sEnableLoadAssetDelayUISprite)
        {
            keyName = "assets/assetbundle/" + keyName.ToLower();
            if (spriteDic.ContainsKey(keyName))
            {
                return spriteDic[keyName];
            }
            else
            {
                Debug.LogError("Cannot find GetSprite source:" + keyName);
            }
            return null;
        }
        else
        {
            string realkeyName = "Assets/AssetBundle/" + keyName + ".png";
            Sprite ret = assetBundleUISprite.m_AssetBundle.LoadAsset<Sprite>(realkeyName);

            if (ret == null)
            {
                Debug.LogWarning("Cannot find Sprite:" + realkeyName);
                realkeyName = "Assets/AssetBundle/" + keyName + ".jpg";
                ret = assetBundleUISprite.m_AssetBundle.LoadAsset<Sprite>(realkeyName);

                if (ret == null)
                {
                    Debug.LogError("Cannot find Sprite:" + realkeyName);
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Bulk mode looks up the lower-cased bare file name, so Jump finds the clip from jump.mp3.
    /// Delay mode passes assetName to LoadAsset unchanged.
    /// </summary>
    public AudioClip GetAudioClip(string assetName)
    {
        if (!GlobalConfigManager.sEnableLoadAssetDelayAudio)
        {
            assetName = assetName.ToLower();
            if (audioClipDic.ContainsKey(assetName))
            {
                return audioClipDic[assetName];
            }
            else
            {
                Debug.LogError("Cannot find audio source:" + assetName);
            }
            return null;
        }
        else
        {
            AudioClip ret = assetBundleAudio.m_AssetBundle.LoadAsset<AudioClip>(assetName);

            if (ret == null)
            {
                Debug.LogError("Cannot find audio source:" + assetName);
            }

            return ret;
        }
    }
}
