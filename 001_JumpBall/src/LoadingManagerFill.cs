/*
 * Runs the startup loading screen: it themes the UI, shows status text and rotating tips, animates
 * a progress bar, loads the CartoonMenu scene additively, and fades from the loading canvas to the
 * menu. Awake hides the canvas and resets prefs when the stored environment differs, and Start
 * themes the screen and builds the LoadingDesc. Update does the rest each frame from
 * LoadingManager counts and AssetLoader.progress. It starts the scene load once every registered
 * item is done, and it starts FadeOut once SplashScreenHide has been called, the scene is ready
 * and the bar is full.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Honeti;
using com.talrevex.mekuru;
using Ads;

public class LoadingManagerFill : MonoBehaviour
{

    /// <summary>
    /// Maps normalised fade time to a blend factor; the default curve is linear from (0,0) to
    /// (1,1).
    /// </summary>
    public AnimationCurve m_smoothCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public GameObject chinaPublishText;
	public TipsText tipsText ;
	public Text chinaPublishVersion;
    public Text loadingTextDesc;
    public Text loadingTextPercent;
    public Image loadingFillImage;
    public Image background;
    public Image logo;
    public Canvas loadingCanvas;
    public CanvasGroup loadingCanvasGroup;
    public GameObject LoadingSceneParent;
    public GameObject splashScreen;
    public float m_fadeDuration;
    public Sprite backgroundGlobalSprite;
    public Sprite backgroundSpringSprite;
    public GameObject backgroundGameObjec1;
    public GameObject backgroundGameObject2;
    public Sprite logoChineseSimpleSprite;
    public Sprite logoChineseTranditional;
    public Sprite logoGlobal;
    public Image loadingOutside;
    public Image loadingInside;

    public Sprite loadingOutsideGlobalSprite;
    public Sprite loadingInsideGlobalSprite;
    public Vector3 loadingInsideGlobalAnchoredPos;
    public Vector2 loadingInsideGlobalSize;
    public Sprite loadingOutsideSpringSprite;
    public Sprite loadingInsideSpringSprite;
    public Vector3 loadingInsideSpringAnchoredPos;
    public Vector2 loadingInsideSpringSize;


    /// <summary>
    /// currentLoadingRate is the fill shown, from 0 to 1; targetLoadingRate is where Update steers
    /// it each frame.
    /// </summary>
    private float currentLoadingRate;
    private float targetLoadingRate;
    private bool isLoadingStart;
    LoadingDesc loadingDesc;
    /// <summary>
    /// Static, so the scene-load stage is shared by every instance and read through
    /// IsLoadSceneComplete.
    /// </summary>
    private static LoadSceneStatus isLoadSceneComplete = LoadSceneStatus.NotStart;
    private bool isNeedToShowRegion;
    private bool isRegionIsShow = false;
    private float m_timerCurrent;


    private static LoadingManagerFill instance = null;
    public static LoadingManagerFill Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        currentLoadingRate = 0;
        targetLoadingRate = 0;
        isLoadingStart = false;
        CheckEnvironment();
        loadingCanvasGroup.alpha = 0;
        ADSHelper.getInstance();
       
    }

	/// <summary>
	/// Only "spring", "global" and "unspecial" change the background and bar sprites; any other
	/// UIVersion leaves the inspector sprites in place. The logo follows the language: simplified
	/// and traditional Chinese get their own sprites, and every other language gets the global one.
	/// </summary>
	public void UpdateTheme(){

        NetworkManagerCreator.Instance.OnChangePopupsManager();
        if(com.talrevex.mekuru.GameUtils.UIVersion=="spring")
        {
            background.sprite = backgroundSpringSprite;
            loadingOutside.sprite = loadingOutsideSpringSprite;
            loadingInside.sprite = loadingInsideSpringSprite;
            loadingInside.rectTransform.sizeDelta = loadingInsideSpringSize;
            loadingInside.rectTransform.anchoredPosition3D = loadingInsideSpringAnchoredPos;
        
        }else if(com.talrevex.mekuru.GameUtils.UIVersion=="global"|| com.talrevex.mekuru.GameUtils.UIVersion=="unspecial"){
			background.sprite = backgroundGlobalSprite;
            loadingOutside.sprite = loadingOutsideGlobalSprite;
            loadingInside.sprite = loadingInsideGlobalSprite;
            loadingInside.rectTransform.sizeDelta = loadingInsideGlobalSize;
            loadingInside.rectTransform.anchoredPosition3D = loadingInsideGlobalAnchoredPos;
        }
        if (LangController.Instance.getLangCode() == LanguageCode.SC)
        {
            logo.sprite = logoChineseSimpleSprite;
        }
        else if (LangController.Instance.getLangCode() == LanguageCode.TC)
        {
            logo.sprite = logoChineseTranditional;
        }
        else {
            logo.sprite = logoGlobal;
        }
	}

    public void UpdateLoadingDescKey(String key)
    {
        loadingDesc.UpdateLoadingDesc(key);
    }
    /// <summary>
    /// LoadingDesc calls this with the new text. The first call comes from the LoadingDesc
    /// constructor in Start before Start adds I18NText, so the component may be missing, hence the
    /// null check.
    /// </summary>
    void descDelegate(String desc)
    {
        loadingTextDesc.text = desc;
        I18NText i18NText = loadingTextDesc.gameObject.GetComponent<I18NText>();
        if (null != i18NText)
        {
            i18NText.updateTranslation(false);
        }


    }

    /// <summary>
    /// Stores an environment number in PlayerPrefs and wipes every preference when none is stored
    /// yet or the stored one differs, so data saved under one environment is cleared when another
    /// starts.
    /// </summary>
    private void CheckEnvironment()
    {
        int environment = -1;
        environment = 0;
        int jumpBallEnvironment = PlayerPrefs.GetInt("jumpBall_environment", -1);

        if (jumpBallEnvironment == -1)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("jumpBall_environment", environment);
        }
        else
        {
            if (jumpBallEnvironment != environment)
            {
                PlayerPrefs.DeleteAll();
                PlayerPrefs.SetInt("jumpBall_environment", environment);
            }
        }

    }

    void Start()
    {
        UpdateTheme();

        isLoadingStart = true;
        loadingDesc = new LoadingDesc(descDelegate);
        // The description stays hidden until changeTips shows it after the splash is gone.
        loadingTextDesc.gameObject.SetActive(false);
        loadingTextDesc.gameObject.AddComponent<Honeti.I18NText>();
		if(ChinaPublish.IsChinaPublish){
			chinaPublishVersion.gameObject.SetActive (true);
		}
		if (ChinaPublish.IsChinaPublish) {
			chinaPublishText.gameObject.SetActive (true);
		}

    }

    /// <summary>
    /// For region selection the canvas stays hidden and Update opens the region popup once the
    /// splash object is inactive. OnSelectRegionClick shows the canvas again.
    /// </summary>
    public void OnSelectRegion()
    {
        isNeedToShowRegion = true;
        loadingCanvasGroup.alpha = 0;
    }
    void LoadingStart()
    {
        isLoadingStart = true;
    }

    public static bool IsLoadSceneComplete
    {
        get
        {
            return isLoadSceneComplete == LoadSceneStatus.Complete;
        }
    }

    /// <summary>
    /// Additive loading keeps the loading scene and its canvas alive while CartoonMenu comes in;
    /// isDone is polled once per frame.
    /// </summary>
    public IEnumerator LoadCartoonMenuLocal()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("CartoonMenu", LoadSceneMode.Additive);
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
        Debug.LogErrorFormat("[{0}],{1}", DateTime.Now, "asyncLoad.isDone");
    }

    /// <summary>
    /// Setting the status to Loading first stops Update from starting this coroutine again on later
    /// frames.
    /// </summary>
    IEnumerator LoadCartoonMenuAsyncScene()
    {
        isLoadSceneComplete=LoadSceneStatus.Loading;
        if (GameUtils.SceneLoaderLocalMode)
        {
            yield return StartCoroutine(LoadCartoonMenuLocal());
        }
        else
        {
            yield return StartCoroutine(AssetLoader.Instance.LoadCartoonMenu());

        }


        // The loading canvas moves to the object named "Main Camera" among those tagged
        // MainCamera, and its own camera is switched off.
        Camera mainCamera = null;

        GameObject[] allMainCameras = GameObject.FindGameObjectsWithTag("MainCamera");

        foreach (GameObject cameraObject in allMainCameras)
        {
            if (cameraObject.name == "Main Camera")
            {
                mainCamera = cameraObject.GetComponent<Camera>();
                break;
            }
        }
        loadingCanvas.worldCamera.gameObject.SetActive(false);
        loadingCanvas.worldCamera = mainCamera;
        while (CartoonMenuController.instance == null)
        {
            yield return null;
        }

        // The menu's Main group is hidden here so that FadeOut can bring it in from zero.
        if (null != cartoonMenuGroups)
        {
            cartoonMenuGroups.alpha = 0;
        }

        // Waiting for the controller's first Update means the menu has run a frame before it
        // becomes the active scene and the status turns Complete.
        while (!CartoonMenuController.instance.isFirstUpdateCalled)
        {
            yield return null;
        }
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("CartoonMenu"));

        isLoadSceneComplete = LoadSceneStatus.Complete;
    }

    CanvasGroup _cartoonMenuGroups;
    /// <summary>
    /// Finds the first CanvasGroup named "Main" under the controller's canvas and caches it. When
    /// none is found the field stays null and the search repeats on the next read. Needs
    /// CartoonMenuController.instance to exist.
    /// </summary>
    CanvasGroup cartoonMenuGroups
    {
        get
        {
            if (null == _cartoonMenuGroups)
            {
                CanvasGroup[] groups = CartoonMenuController.instance.canvas.GetComponentsInChildren<CanvasGroup>();
                CanvasGroup target = null;
                foreach (CanvasGroup group in groups)
                {
                    if (group.name == "Main")
                    {
                        target = group;
                        break;
                    }
                }
                _cartoonMenuGroups = target;
            }
            return _cartoonMenuGroups;
        }
    }
    bool isFadeOut;
    /// <summary>
    /// isFadeOut is set at once so that Update does not start a second fade.
    /// </summary>
    IEnumerator FadeOut()
    {
        isFadeOut = true;
        m_timerCurrent = 0;
        if (null != cartoonMenuGroups)
        {
            background.gameObject.SetActive(false);
        }
        // When the splash left after all loading was already done, the loading canvas was never
        // shown, so the switch is instant.
        if (isSplashDisappearAfterAllLoadComplete)
        {
            loadingCanvasGroup.alpha = 0f;
            cartoonMenuGroups.alpha = 1f;
        }
        else
        {
            // Cross-fades over m_fadeDuration. Example: a duration of 0.5 s, 0.25 s elapsed and
            // the linear curve give loading alpha 0.5 and menu alpha 0.5. Each step waits about
            // 0.01 s.
            while (m_timerCurrent <= m_fadeDuration)
            {
                m_timerCurrent += Time.deltaTime;
                if (!isSplashDisappearAfterAllLoadComplete)
                {
                    var value = Mathf.Lerp(1, 0, m_smoothCurve.Evaluate(m_timerCurrent / m_fadeDuration));

                    loadingCanvasGroup.alpha = value;
                }
                if (null != cartoonMenuGroups)
                {
                    var value2 = Mathf.Lerp(0, 1, m_smoothCurve.Evaluate(m_timerCurrent / m_fadeDuration));

                    cartoonMenuGroups.alpha = value2;
                }

                yield return m_skipFrame;
            }
        }


		// After the fade the loading objects are turned off, the menu board and sound start, and
		// deep links are checked.
		loadingCanvas.gameObject.SetActive(false);
        LoadingSceneParent.gameObject.SetActive(false);
        CartoonMenuController.instance.showBoard();
        CartoonMenuController.instance.playSound();
        sceneCartoonMenuActiveCallback();

    }

    void ShowLoadingDetail()
    {
        loadingTextDesc.gameObject.SetActive(true);
    }

    /// <summary>
    /// isSplashDisappearAfterAllLoadComplete selects the instant switch in FadeOut;
    /// didSplashDisappear is one of the conditions for starting FadeOut.
    /// </summary>
    bool isSplashDisappearAfterAllLoadComplete = false;
    bool didSplashDisappear = false;
    public WaitForSeconds waitForShowLoading;
    public float showLoadingDetailDelaySeconds = 3;
    private readonly WaitForSeconds m_skipFrame = new WaitForSeconds(0.01f);
    /// <summary>
    /// SplashScreen calls this when its panel goes away. If every registered item and the scene are
    /// already done, the canvas stays hidden and FadeOut will switch instantly.
    /// </summary>
    public void SplashScreenHide()
    {


        int loadingCount = LoadingManager.Instance.LoadingItemsTotalCount;
        int loadingCompleteCount = LoadingManager.Instance.LoadingItemsCompleteCount;

        if ((loadingCount == loadingCompleteCount) && isLoadSceneComplete== LoadSceneStatus.Complete)
        {
            isSplashDisappearAfterAllLoadComplete = true;
            loadingCanvasGroup.alpha = 0;
        }

        // Built here because changeTips yields it, so it must exist before that coroutine starts.
        waitForShowLoading = new WaitForSeconds(showLoadingDetailDelaySeconds);

        StartCoroutine(changeTips());

		LoadingStart();
        didSplashDisappear = true;


    }

    /// <summary>
    /// Loops for as long as this behaviour runs. It shows one tip through
    /// TipsText.ChangeTips(false), then the status description for showLoadingDetailDelaySeconds,
    /// then the next tip.
    /// </summary>
    IEnumerator changeTips()
    {

		while (true) {
			tipsText.gameObject.SetActive(true);
			loadingTextDesc.gameObject.SetActive (false);
			yield return tipsText.ChangeTips (false);
			tipsText.gameObject.SetActive(false);
			loadingTextDesc.gameObject.SetActive (true);
			yield return waitForShowLoading;
		}
    }

    void onChangeTips() {
        ShowLoadingDetail();
    }

    void OnSelectRegionClick()
    {
        UserManager.Instance.JudgeRegion();
        loadingCanvasGroup.alpha = 1;
    }


    void Update()
    {
        // Start sets isLoadingStart, so this body runs from the first frame.
        if (isLoadingStart)
        {
           
            // Reveals the canvas once, unless region selection is pending.
            if (!isNeedToShowRegion&&!isLoadingCavasGroupSetAlpha1AfterFirstUpdate)
            {
                loadingCanvasGroup.alpha = 1;
                isLoadingCavasGroupSetAlpha1AfterFirstUpdate = true;
            }
            if(isNeedToShowRegion && !isRegionIsShow && !splashScreen.GetActive())
            {
                Debug.LogWarning("show PopUp");
                 loadingCanvasGroup.alpha = 0;
                PopupsManager.Instance.OpenRegionPopup(OnSelectRegionClick, true);
                isRegionIsShow = true;
            }


            int totalCount = LoadingManager.Instance.LoadingItemsTotalCount;
            // With nothing registered yet, the bar and the scene load wait, and the division by
            // the count below is avoided.
            if (totalCount == 0)
            {
                return;
            }
            int completeCount = LoadingManager.Instance.LoadingItemsCompleteCount;
            float DOLoadWeight = 0.9f;

            // Half the target comes from finished items and half from AssetLoader.progress, each
            // scaled by 0.9, so the target tops out at 0.9 until the scene is ready. Example: 2 of
            // 4 done and progress 0.5 give 0.225 + 0.225 = 0.45, and increaseRate is 0.9 / 4 =
            // 0.225.
            targetLoadingRate = ((float)completeCount) / totalCount * DOLoadWeight;
            targetLoadingRate = targetLoadingRate / 2;
            targetLoadingRate += AssetLoader.Instance.progress * 0.9f / 2;
            float increaseRate = (1.0f / totalCount) * DOLoadWeight;
            if (isLoadSceneComplete == LoadSceneStatus.Complete)
            {
                targetLoadingRate = 1f;
            }

            // Two steps move the bar: a fixed 0.01 per frame while it is below the target, then 1%
            // of the gap to target plus increaseRate, which lets the bar creep ahead of the
            // target. Example: at 0.2 with a target of 0.45, the first step gives 0.21 and the
            // second adds (0.675 - 0.21) / 100 = 0.00465.
            if (currentLoadingRate < targetLoadingRate - 0.00000001)
            {
                var diff = (targetLoadingRate + increaseRate) - currentLoadingRate;
                currentLoadingRate += 0.01f;
            }

            if (currentLoadingRate < targetLoadingRate + increaseRate)
            {
                var diff = (targetLoadingRate + increaseRate) - currentLoadingRate;
                var Per = diff / 100.0f;
                currentLoadingRate += Per;
            }

            // Logs the progress state at most once a second.
            if (Time.time - lastDebugTime > 1)
            {
                lastDebugTime = Time.time;
                Debug.LogFormat("currentLoadingRate={0}, targetLoadingRate={1}, totalCount={2}, completeCount={3}", currentLoadingRate, targetLoadingRate, totalCount, completeCount);
                Debug.Log(LoadingManager.Instance.ToDebugString());
            }

            // Clamped so that the fill and the percent label stop at 100.
            if (currentLoadingRate >= 1f)
            {
                currentLoadingRate = 1;
            }

            loadingFillImage.fillAmount = currentLoadingRate;
            loadingTextPercent.text = Math.Floor(currentLoadingRate * 100) + "%";

            
			// The percent label's width follows the bar: twice the filled length plus twice the
			// text's preferred width plus 10.
			var size= loadingTextPercent.rectTransform.sizeDelta;
			
			size.x = loadingFillImage.rectTransform.rect.width * loadingFillImage.fillAmount*2.0f;
			size.x += loadingTextPercent.preferredWidth*2.0f + 10;
			
			loadingTextPercent.rectTransform.sizeDelta=size;

            // Starts the scene load once every registered item is done; the NotStart check limits
            // this to a single start.
            if (completeCount == totalCount && isLoadSceneComplete == LoadSceneStatus.NotStart)
            {
                StartCoroutine(LoadCartoonMenuAsyncScene());
            }


            Debug.LogWarningFormat("{0},{1},{2},{3},{4},{5}", 
                didSplashDisappear,
                completeCount == totalCount,
                isLoadSceneComplete == LoadSceneStatus.Complete,
                currentLoadingRate,
                splashScreen.GetActive(),
                isFadeOut);
            // FadeOut needs all of these: SplashScreenHide has run, all items are done, the scene
            // is Complete, the bar is at 0.999 or more, the splash object is inactive, and no fade
            // is already running.
            if (didSplashDisappear && 
                completeCount == totalCount && 
                isLoadSceneComplete == LoadSceneStatus.Complete && 
                currentLoadingRate >= 0.999f && 
                !splashScreen.GetActive()&&!isFadeOut)
            {
                
                StartCoroutine(FadeOut());
            }
        }
    }
    bool isLoadingCavasGroupSetAlpha1AfterFirstUpdate;
    void sceneCartoonMenuActiveCallback()
    {
        UnityEngine.Debug.Log("set active scene CartoonMenu");
        UnityDeeplinks.Instance.checkCallDeeplink();
    }

    float lastTargetAmount;

    float lastDebugTime;
    /// <summary>
    /// Moves NotStart, then Loading, then Complete; Update starts the load only from NotStart.
    /// </summary>
    private enum LoadSceneStatus
    {
        NotStart,
        Loading,
        Complete
    }
}
