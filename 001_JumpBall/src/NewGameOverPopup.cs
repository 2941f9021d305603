/*
 * Shows the end-of-match result panel. When it opens, it records the rank, awards a crown, and
 * plays a chain of iTween animations that reveals the rank, then the won coins, then the back,
 * share and optional ad buttons. OpenWithData resets the per-opening flags, stores the values and
 * callbacks, and starts the chain. Each iTween step names the next private method through
 * "oncomplete", so the order is scaleTopLeft, moveTopLeft, then coinAreaScale (or bottomShow in AR
 * mode), the coin count, moveCoinsArea and bottomShow. doBottomShow reveals the buttons at most
 * once per opening, whether the double-coins popup or the panel itself calls it.
 * updateDataAfterGivenCoins applies an ad reward by counting the shown coins up and greying out
 * the ad button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NewGameOverPopup : MonoBehaviour
{
    [SerializeField]
    private Text mWinCoinsText;
    [SerializeField]
    private Text mAdsCoinsText;
    [SerializeField]
    private Text mRankText;
    [SerializeField]
    private Text mEnoughCoinsText;
    [SerializeField]
    private GameObject mTopLeft;
    [SerializeField]
    private GameObject mBottomLeft;
    [SerializeField]
    private GameObject mAdsArea;
    [SerializeField]
    private GameObject mCoinsArea;
    [SerializeField]
    private Image mLightBg;
    [SerializeField]
    private Image mTrophy;
    [SerializeField]
    private Image mCoinImage;
    [SerializeField]
    private Image mBottomBlackbg;
    [SerializeField]
    private Button mILikeAdsBtn;
    [SerializeField]
    private Button mShareBtn;
    [SerializeField]
    private Button mBackBtn;
    [SerializeField]
    private EndMatchScreenCap mEndMatchScreenCap;
    /// <summary>
    /// Waypoints for the iTween path moves, also drawn as editor gizmos by OnDrawGizmos.
    /// </summary>
    public Transform[] mTopLeftPaths;
    public Transform[] mCoinAreaPaths;
    public Transform[] mCoinAreaNoAdsPaths;
    
    /// <summary>
    /// Callbacks supplied by the caller; back and ad callbacks receive a coin amount.
    /// </summary>
    private System.Action mShareAction;
    private System.Action<int> mBackAction;
    private System.Action<int> mILikeAdsAction;

    private int mWinCoins;
    private int mAdsCoins;
    private int mRank;

    private Vector3 mAdsAreaOriPos;
    private Vector3 mShareBtnOriPos;
    private Vector3 mBackBtnOriPos;

    /// <summary>
    /// True when winCoins arrives as -1, which shows mEnoughCoinsText instead of a coin count.
    /// </summary>
    private bool sEnoughCoins;
    /// <summary>
    /// Set after a successful ad reward so that ShouldShowAd turns false for the rest of this
    /// opening.
    /// </summary>
    private bool getDoubleCoins;
    /// <summary>
    /// Guards doBottomShow so the button slide-ins run only once per opening.
    /// </summary>
    private bool isBttomAnimShow;
    /// <summary>
    /// Ad eligibility snapshot taken in OpenWithData.
    /// </summary>
    private bool shouldShowAd;
    /// <summary>
    /// initParams moves the black background down by this offset, and aplhaBottomBlackBg moves it
    /// back up, so each opening must run both exactly once or the background drifts.
    /// </summary>
    private Vector3 mBottomBlackBgDeltaPos = new Vector3(0, 366, 0);
    /// <summary>
    /// Base animation delay; steps that wait longer use ANIM_DELAY * 8, which is 0.8 seconds.
    /// </summary>
    private float ANIM_DELAY = 0.1f;

   /// <summary>
   /// Evaluated on every read, so a reward arriving mid-sequence stops later steps from offering
   /// the ad.
   /// </summary>
   private bool ShouldShowAd
    {
        get
        {
            return !getDoubleCoins && shouldShowAd;
        }
    }
    /// <summary>
    /// Caches the buttons' resting local positions; the slide-ins animate from 200 units below
    /// these back to where they are.
    /// </summary>
    void Start ()
	{
        mAdsAreaOriPos  = mAdsArea.transform.localPosition;
        mShareBtnOriPos = mShareBtn.transform.localPosition;
        mBackBtnOriPos  = mBackBtn.transform.localPosition;
	}
    public void OpenWithData(int rank, int winCoins, int adsCoins, System.Action shareAction, System.Action<int> backAction, System.Action<int> ilikeAdsAction)
    {
        PlayerPrefs.SetInt(GameOverPopup.KEY_BEST_RANK, rank);
        getDoubleCoins = false;
        isBttomAnimShow = false;
        // Cleared so that the delayed screen capture can run for this opening.
        backPressed = false;
        shouldShowAd = !getDoubleCoins &&
                       !UserDao.Instance.IsUserReachTodayMaxCoins &&
                       !NetworkManager.Instance.isARMode &&
                       Ads.ADSABController.getInstance().shouldShowRewardAd(RankController.Instance.GetMyRank());
        // -1 is the sentinel for the "enough coins" case.
        sEnoughCoins  = winCoins == -1;
        mShareAction  = shareAction;
        mBackAction   = backAction;
        mILikeAdsAction = ilikeAdsAction;
        mRank         = rank;
        mWinCoins     = winCoins;
        mAdsCoins     = adsCoins; 
        if (ChinaPublish.IsChinaPublish)
        {
            mRankText.text = "第" + rank.ToString() + "名";
        }
        else
        {
            mRankText.text     = "No." + rank.ToString();
        }
        mWinCoinsText.text = winCoins.ToString();
        mAdsCoinsText.text = "x2";

        // Trophy tier by rank: 1 to 3 gold, 4 to 8 silver, otherwise bronze; rank 5 gives silver.
        // The sprite is chosen from this rank-only tier before the offline adjustment below.
        CrownType crownType = CrownType.Gold;
        if (rank <= 3)
        {
            crownType = CrownType.Gold;
        }else if (rank <= 8)
        {
            crownType = CrownType.Silver;
        }
        else
        {
            crownType = CrownType.Bronze;
        }
        mTrophy.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/gameover_trophy_" + (int)crownType);
        // Offline, difficulty 1 always awards bronze, and difficulty 2 lowers the tier by one
        // (gold to silver, silver or bronze to bronze); other levels keep the rank tier.
        if (NetworkManager.Instance.isOfflineMode())
        {
            if (DebugConfigController.AIDifficultyLevel == 1)
            {
                crownType = CrownType.Bronze;
            }else if (DebugConfigController.AIDifficultyLevel == 2)
            {
                if (crownType == CrownType.Gold)
                {
                    crownType = CrownType.Silver;
                }else
                {
                    crownType = CrownType.Bronze;
                }
            }
        }
        // Whole days since the Unix epoch; Convert.ToInt32 rounds to the nearest integer, so 100.6
        // days is stored as 101.
        System.TimeSpan t = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
        if (UserManager.Instance.CheckIfBeginnersFinshed() && !NetworkManager.Instance.isARMode)
        {
            // Crowns are awarded only after the beginner stage and never in AR mode.
            CrownAndTreasureManager.Instance.AddCrown(new CrownEntry(crownType, System.Convert.ToInt32(t.TotalDays), CrownMode.defualt, 0, true));
        }
        // Only offline wins are counted per difficulty level.
        if (NetworkManager.Instance.isOfflineMode() && rank == 1)
        {
            SelectedDifficultyManager.Instance.AddGameCount(DebugConfigController.AIDifficultyLevel);
        }
        // Sends a report whenever the A/B controller refuses a reward ad for the current rank.
        if(!Ads.ADSABController.getInstance().shouldShowRewardAd(RankController.Instance.GetMyRank()))
        {
            DortevoReport.Send(EventTag.AD_REACH_LIMIT, EventRepotController.getUnRelateGameReportDicBase());   
        }
        // initParams must hide and reset everything before startAnim begins the chain; the panel
        // is shown only afterwards.
        this.initParams();
        this.startAnim();
        base.gameObject.SetActive(true);
    }
    /// <summary>
    /// Takes the screenshot first and calls the share callback only when the capture reports
    /// completion.
    /// </summary>
    public void onShare()
    {
        mEndMatchScreenCap.OnScreenCapOnly(() =>
        {
            doShare();
        });
    }
    /// <summary>
    /// Setting backPressed stops a still-pending captureScreen Invoke from reopening the capture
    /// view. The callback receives mWinCoins, which an ad reward does not change.
    /// </summary>
    public  void onBack()
    {
        if (mEndMatchScreenCap.gameObject.GetActive())
        {
            ScreenshotHelper.iClear();
            mEndMatchScreenCap.gameObject.SetActive(false);
        }

        backPressed = true;
        if (mBackAction != null)
        {
            mBackAction(mWinCoins);
        }
    }
    /// <summary>
    /// Reveals the bottom buttons (a no-op if already shown), then hands the ad reward amount to
    /// the callback.
    /// </summary>
    public  void onAds()
    {
        doBottomShow();
        if (mILikeAdsAction != null)
        {
            mILikeAdsAction(mAdsCoins);
        }
    }
    /// <summary>
    /// Replays the whole opening using the values stored by the last OpenWithData.
    /// </summary>
    public  void testAnim()
    {
        OpenWithData(mRank, mWinCoins, mAdsCoins, mShareAction, mBackAction, mILikeAdsAction);
    }
    public  int getCurWinCoins()
    {
        return mWinCoins;
    }
    /// <summary>
    /// Counts the coin text from start to end without moving the coin area afterwards.
    /// </summary>
    public  void onJumpMyCoinsText(int start, int end)
    {
        AudioManager.instance.PlayCoin();
        StartCoroutine(IEJumpNumber(mWinCoinsText, start, end, 0.8f, false));
    }
    /// <summary>
    /// Greys the button and its text when disabled; the click listener's offset is zeroed only on
    /// disable.
    /// </summary>
    public  void disableILikeAdsBtn(bool disable)
    {
        mILikeAdsBtn.enabled = !disable;
        Color color;
        ColorUtility.TryParseHtmlString(disable ? "#9f9f9f" : "#ffffffff", out color);
        mILikeAdsBtn.image.color = color;
        mAdsCoinsText.color = color;
        if (disable)
        {
            mILikeAdsBtn.GetComponent<ButtonClickTriggerListener>().setOffset(0);
        }
    }
    private void initParams()
    {
        mTopLeft.SetActive(false);
        mCoinsArea.SetActive(false);
        mShareBtn.gameObject.SetActive(false);
        mBackBtn.gameObject.SetActive(false);
        mAdsArea.SetActive(false);
        mTopLeft.transform.localPosition = Vector3.zero;
        mCoinsArea.transform.localPosition = Vector3.zero;
        mBottomBlackbg.gameObject.transform.localPosition = mBottomBlackbg.gameObject.transform.localPosition - mBottomBlackBgDeltaPos;
    }
    private void startAnim()
    {
        scaleTopLeft();
    }
    /// <summary>
    /// Waits one second, then restores the background position and fades it in from transparent
    /// over six seconds (f - 1).
    /// </summary>
    private void alphaBottomBackBg()
    {
        Invoke("aplhaBottomBlackBg", 1f);
    }

    private void aplhaBottomBlackBg()
    {
        mBottomBlackbg.gameObject.transform.localPosition = mBottomBlackbg.gameObject.transform.localPosition + mBottomBlackBgDeltaPos;
        mBottomBlackbg.canvasRenderer.SetAlpha(0);
        float f = 7;
        mBottomBlackbg.CrossFadeAlpha(1f, f - 1, false);
    }
    
    /// <summary>
    /// Spins the light background around z endlessly at a constant rate.
    /// </summary>
    private void rotateLight()
    {
        Hashtable ht = new Hashtable();
        ht.Add("loopType", "loop");
        ht.Add("easeType", iTween.EaseType.linear);
        ht.Add("z", 1f);
        ht.Add("speed", 10f);
        iTween.RotateBy(mLightBg.gameObject, ht);
    }

    /// <summary>
    /// First animation step: grows the rank block from zero scale over 1.5 seconds while the light
    /// and background effects start.
    /// </summary>
    private void scaleTopLeft()
    {
        mTopLeft.SetActive(true);
        rotateLight();
        alphaBottomBackBg();
        Hashtable ht = new Hashtable();
        ht.Add("time", 1.5f);
        ht.Add("loopType", "none");
        ht.Add("scale", new Vector3(0, 0, 0));
        ht.Add("oncompletetarget", this.gameObject);
        ht.Add("oncomplete", "moveTopLeft");
        iTween.ScaleFrom(mTopLeft, ht);
    }

    /// <summary>
    /// In AR mode the coin area is skipped and the chain jumps straight to bottomShow.
    /// </summary>
    private void moveTopLeft()
    {
        Hashtable ht = new Hashtable();
        ht.Add("path", mTopLeftPaths);
        ht.Add("time", 0.6f);
        ht.Add("movetopath", true);
        ht.Add("orienttopath", false);
        ht.Add("oncompletetarget", this.gameObject);
        ht.Add("oncomplete", NetworkManager.Instance.isARMode ? "bottomShow" : "coinAreaScale");
        ht.Add("delay", ANIM_DELAY);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.MoveTo(mTopLeft, ht);
    }
    /// <summary>
    /// The coin text stays hidden until IEJumpNumber activates it, so the count never flashes its
    /// final value.
    /// </summary>
    private void coinAreaScale()
    {
        mCoinsArea.SetActive(true);
        mWinCoinsText.gameObject.SetActive(false);
        mEnoughCoinsText.gameObject.SetActive(sEnoughCoins);
        mCoinImage.gameObject.SetActive(!sEnoughCoins);
        if (sEnoughCoins)
        {
            scaleEnoughCoinTextImage();
        }
        else
        {
            Hashtable ht = new Hashtable();
            ht.Add("time", 1.5f);
            ht.Add("loopType", "none");
            ht.Add("scale", new Vector3(0, 0, 0));
            ht.Add("oncompletetarget", this.gameObject);
            ht.Add("oncomplete", "coinsTextJump");
            ht.Add("delay", ANIM_DELAY);

            iTween.ScaleFrom(mCoinImage.gameObject, ht);
        }
    }

    private void coinsTextJump()
    {
        StartCoroutine(IEJumpNumber(mWinCoinsText, 1, mWinCoins, 0.8f, true));
        AudioManager.instance.PlayCoin();
    }

    /// <summary>
    /// Counts in about 24 steps (0.8 s at an assumed 30 steps per second), one per rendered frame,
    /// so real duration varies with frame rate. Integer maths: start 1 and end 49 show 1 + 12 * 48
    /// / 24 = 25 at step 12, and the last line forces the exact end value. The coin text is
    /// activated whatever Text is passed.
    /// </summary>
    private IEnumerator IEJumpNumber(Text text, int start, int end, float time, bool needMoveCoinsArea)
    {
        yield return new WaitForSeconds(ANIM_DELAY);
        mWinCoinsText.gameObject.SetActive(true);
        var deltaNum = end - start;
        var waitTime = 1.0f / 30;
        int waitNum = (int) (time / waitTime);
        for (int i = 0; i < waitNum; i++)
        {
            text.text = (start + i * deltaNum / waitNum).ToString();
            yield return null;
        }
        text.text = end.ToString();
        StopCoroutine(IEJumpNumber(text, start, end, time, needMoveCoinsArea));
        if(needMoveCoinsArea)
        {
            moveCoinsArea();
        }
    }

    /// <summary>
    /// Delayed 0.8 seconds, then continues to bottomShow like the counting path.
    /// </summary>
    private void scaleEnoughCoinTextImage()
    {
        Hashtable ht = new Hashtable();
        ht.Add("time", 1.5f);
        ht.Add("loopType", "none");
        ht.Add("scale", new Vector3(0, 0, 0));
        ht.Add("oncompletetarget", this.gameObject);
        ht.Add("delay", ANIM_DELAY * 8);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("oncomplete", "bottomShow");
        iTween.ScaleFrom(mEnoughCoinsText.gameObject, ht);
    }

    /// <summary>
    /// With the default argument, the area follows mCoinAreaPaths.
    /// </summary>
    private void moveCoinsArea(bool enoughAd = false)
    {
        Hashtable ht = new Hashtable();
        ht.Add("path", enoughAd ? mCoinAreaNoAdsPaths : mCoinAreaPaths);
        ht.Add("time", 0.6f);
        ht.Add("movetopath", true);
        ht.Add("orienttopath", false);
        ht.Add("oncompletetarget", this.gameObject);
        ht.Add("delay", ANIM_DELAY * 8);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("oncomplete", "bottomShow");
        iTween.MoveTo(mCoinsArea, ht);
    }

    /// <summary>
    /// The popup is given onAds and doBottomShow as its callbacks, so the buttons appear once it is
    /// answered either way.
    /// </summary>
    private void bottomShow()
    {
        if (ShouldShowAd)
        {
            PopupsManager.Instance.OpenGameOverDoubleCoinsPopup(onAds,doBottomShow);
        }
        else
        {
            doBottomShow();
        }
   
    }

    /// <summary>
    /// Back appears at once, share slides in at 0.4 s, and the ad area at 0.6 s only if the ad is
    /// still allowed.
    /// </summary>
    public void doBottomShow()
    {
        if (isBttomAnimShow)
            return;
        isBttomAnimShow = true;
        backBtnShow();
        shareBtnShow();
        if (ShouldShowAd)
        {
            adsAreaShow();
        }
    }
    /// <summary>
    /// Activation is timed by Invoke to match the 0.6 s tween delay, so the area appears exactly
    /// when it starts sliding up.
    /// </summary>
    private void adsAreaShow()
    {
        Invoke("adBtnVisible", 0.6f);
        Hashtable ht = new Hashtable();
        ht.Add("time", 0.2f);
        ht.Add("y", mAdsAreaOriPos.y - 200f);
        ht.Add("islocal", true);
        ht.Add("delay", 0.6f);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.MoveFrom(mAdsArea, ht);
    }

    private void shareBtnShow()
    {
        Invoke("shareBtnVisible", 0.4f);
        Hashtable ht = new Hashtable();
        ht.Add("time", 0.2f);
        ht.Add("y", mShareBtnOriPos.y - 200f);
        ht.Add("islocal", true);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("delay", 0.4f);
        iTween.MoveFrom(mShareBtn.gameObject, ht);
    }
    private void backBtnShow()
    {
        backBtnVisible();
        Hashtable ht = new Hashtable();
        ht.Add("time", 0.2f);
        ht.Add("y", mBackBtnOriPos.y - 200f);
        ht.Add("islocal", true);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("delay", 0f);
        ht.Add("oncompletetarget", this.gameObject);
        iTween.MoveFrom(mBackBtn.gameObject, ht);
        // The capture waits longer when the ad area still has to appear.
        Invoke("transPermissionAndCaptureScreen", ShouldShowAd ? 1 : 0.6f);
    }

    private void transPermissionAndCaptureScreen()
    {
        captureScreen();
    }
    /// <summary>
    /// Skipped if back was pressed before the delayed call fired.
    /// </summary>
    private void captureScreen()
    {
        if(backPressed)
        {
            return;
        }
        mEndMatchScreenCap.gameObject.SetActive(true);
        mEndMatchScreenCap.Rank = mRank;
    }
    private void shareBtnVisible()
    {
        mShareBtn.gameObject.SetActive(true);
    }

    private void backBtnVisible()
    {
        mBackBtn.gameObject.SetActive(true);
    }

    private void adBtnVisible()
    {
        mAdsArea.SetActive(true);
    }
    void OnDrawGizmos()
    {
        iTween.DrawLine(mTopLeftPaths, Color.yellow );
        iTween.DrawPath(mTopLeftPaths, Color.red);
    }

    void doShare()
    {
        if (mShareAction != null)
        {
            mShareAction();
        }
    }

    /// <summary>
    /// Ignored unless the reward succeeded; then the displayed coins count up by gotCoins, the ad
    /// button is disabled and no further ad is offered.
    /// </summary>
    public void updateDataAfterGivenCoins(int gotCoins,bool getSuccess)
    {
        if (getSuccess)
        {
            int coins = getCurWinCoins();
            onJumpMyCoinsText(coins, coins + gotCoins);
            disableILikeAdsBtn(true);
            getDoubleCoins = true;
        }
    }
    /// <summary>
    /// Set by onBack and read by captureScreen; OpenWithData resets it.
    /// </summary>
    bool backPressed = false;
}
