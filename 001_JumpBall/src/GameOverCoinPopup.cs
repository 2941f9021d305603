/*
 * Second game-over screen, showing the coins won and an optional double-coins ad button.
 * OpenWithData stores the amounts and callbacks, shows the balance from before the winnings, and
 * picks the ad area from the A/B controller and the player's rank. Update waits until the first
 * child PlayMaker FSM reports "idle", then inAction sends the move-in events and plays the coin
 * animation. PlayAgain and ILikeAds pass winCoins or adsCoins to their callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Ads;
using Debug = UnityEngine.Debug;


public class GameOverCoinPopup : CustomPopup
{
    public Text mWinCoinsText;
    public Text mAdsCoinsText;
    public Text mTotalCoinsText;
    public Text mGetDoubleCoinText;
    public Button mILikeAds;


    private System.Action<int> mPlayAgainAction;
    private System.Action<int> mILikeAdsAction;
    private int mWinCoins;
    private int mAdsCoins;
    private int mMyCoins;
    /// <summary>
    /// Set in Start, so it stays null until a popup has started, and the last one started replaces
    /// any earlier one.
    /// </summary>
    public static GameOverCoinPopup instance;
    void Start(){
        instance = this;
    }
                            
    public void OpenWithData(int winCoins, int adsCoins, System.Action<int> playagainAction, System.Action<int> ilikeAdsAction)
    {
        mWinCoinsText.text = winCoins.ToString();
        // The label is always "x2", whatever adsCoins holds.
        mAdsCoinsText.text = "x2";

        // Shows the balance before this game's winnings: with a balance of 500 and 120 won, 380 is
        // shown until playMyCoinAnim switches the text to 500.
        setMyCoins(UserDao.Instance.MoneyInt - winCoins);
        mILikeAds.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
        mPlayAgainAction = playagainAction;
        mILikeAdsAction = ilikeAdsAction;
        mWinCoins = winCoins;
        mAdsCoins = adsCoins;
        // When the controller allows a reward ad at the player's rank, the ad area is shown, its
        // button is enabled and the AD_REACH_LIMIT event is reported; otherwise the area is
        // hidden.
        if(ADSABController.getInstance().shouldShowRewardAd(RankController.Instance.GetMyRank()))
        {
            activeAdsArea(true);
            disableILikeAdsBtn(false);
            DortevoReport.Send(EventTag.AD_REACH_LIMIT,  EventRepotController.getUnRelateGameReportDicBase());
        }else{
            activeAdsArea(false);
        }    
        gameObject.SetActive(true);
        // Setting needInAction makes Update call inAction once the child FSM is idle.
        needInAction = true;
        // The coin sound plays 0.7 seconds after opening.
        Invoke("playCoinSound", 0.7F);
    }

    public void setMyCoins(int coins)
    {
        mMyCoins = coins;
    }

    private void setMyCoinsText()
    {
        mTotalCoinsText.text = mMyCoins.ToString();
    }

    public void PlayAgain()
    {
        for (int i = 0; i < getPMS().Length;i++ )
        {
            getPMS()[i].SendEvent("UI_MOVEOUT");
        }
        OnPlayAgain();
    }

    public void ILikeAds()
    {
        // Lowers the background music before handing control to the ad callback.
        AudioManager.instance.bgmVolumeDown(1f);

        OnILikeAds();
    }

    public void OnILikeAds()
    {
        if (mILikeAdsAction != null)
        {
            mILikeAdsAction.Invoke(mAdsCoins);
        }
    }

    private string getPMSState()
    {
        // Only the first child FSM's state decides when the move-in starts.
        if (getPMS() != null && getPMS().Length > 0)
        {
            return getPMS()[0].ActiveStateName;
        }

        return "PMS 0 no state";
    }

    public void inAction()
    {
        for (int i = 0; i < getPMS().Length; i++)
        {
            getPMS()[i].SendEvent("UI_MOVEIN");
        }
        playMyCoinAnim();

        needInAction = false;
    }

    public void OnPlayAgain()
    {
        if (mPlayAgainAction != null)
        {
            mPlayAgainAction.Invoke(mWinCoins);
        }
        // Play-again hides the object directly instead of going through Close.
        gameObject.SetActive(false);
    }

    private void playCoinSound()
    {
        AudioManager.instance.playGameAudioWithName("16_crown", true);
    }

    void Update()
    {
        if (needInAction && getPMSState() == "idle")
        {
            inAction();
        }
    }

    private PlayMakerFSM[] pms;
    private bool needInAction = false;
    private PlayMakerFSM[] getPMS()
    {
        // Caches the child FSMs on first use; the lookup runs again as long as none are found.
        if (pms == null || pms.Length == 0)
        {
            pms = GetComponentsInChildren<PlayMakerFSM>();
        }
        return pms;
    }

    public void playMyCoinAnim()
    {
        for (int i = 0; i < getPMS().Length; i++)
        {
            getPMS()[i].SendEvent("GAMEOVERCOINPOPUP.UI_SCALE");
        }
        // Writes the old balance first, then reloads the real balance and rewrites the text 0.2
        // seconds later, so the number jumps while the scale animation plays.
        setMyCoinsText();
        mMyCoins = UserDao.Instance.MoneyInt;
        Invoke("setMyCoinsText", 0.2F);
        AudioManager.instance.PlayCoin();
    }
    public void disableILikeAdsBtn(bool disable)
    {
        // Disabling the Button component stops clicks; grey "#9f9f9f" tints both the button and
        // the "x2" label, and white restores them.
        mILikeAds.enabled = !disable;
        Color c;
        if(ColorUtility.TryParseHtmlString(disable? "#9f9f9f": "#ffffffff", out c)){          
                mILikeAds.image.color = c;
                mAdsCoinsText.color = c;
        }   
        if(disable){
            // The listener's offset is reset only when the button is disabled.
            mILikeAds.GetComponent<ButtonClickTriggerListener>().setOffset(0);
        }
             
        
    }
    private void activeAdsArea(bool active){     
        mILikeAds.gameObject.SetActive(active);
        mGetDoubleCoinText.gameObject.SetActive(active);     
    }

}
