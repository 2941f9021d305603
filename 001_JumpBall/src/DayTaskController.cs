/*
 * Drives a rewarded-ad free-gift button and its cooldown label, keeping their state in
 * PlayerPrefs. requireFreeGift shows the ad only when the A/B controller allows it. It registers
 * callbacks that stop and restore sound and count granted rewards. resultDayFreeGiftReqTimes
 * counts successful requests and, from the third one on, stores an expiry 300 seconds ahead. setUI
 * loads that expiry into mExpireDate, and coolTime counts it down once per second until it
 * refreshes the UI.
 */
using UnityEngine;
using Ads;
using System;
using UnityEngine.UI;

/*
 * 控制免费领取的按钮
 */
public class DayTaskController : MonoBehaviour
{
    public Button mFreeGiftBtn;
    public Text mCoolTimeText;

    /// <summary>
    /// Set by setUI. It is true while the stored expiry is still in the future.
    /// </summary>
    private bool isInCoolTime = false;

    private static int COOL_TIME = 300; // 冷却时间(秒)
    private static int MAX_SHOW_COOL_TIMES = 3;//连续点击三次

    /// <summary>
    /// PlayerPrefs key that holds the cooldown expiry as a DateTime.ToString string.
    /// </summary>
    private static string LAST_FREE_GIFT_COOL_TIME = "lastFreeGiftCoolTime";

    /// <summary>
    /// Expiry loaded by setUI and shared with coolTime, which counts down against it without
    /// reading PlayerPrefs again.
    /// </summary>
    private DateTime mExpireDate;

    void Start()
    {
        // Both stay hidden until setUI runs.
        mFreeGiftBtn.gameObject.SetActive(false);
        mCoolTimeText.gameObject.SetActive(false);
    }

    public void requireFreeGift()
    {
        // If the A/B controller does not allow the free main ad, nothing happens and no callbacks
        // are registered.
        if (ADSABController.getInstance().shouldShowGameFreeMainAd())
        {
            ADSHelper.getInstance()
                .addAvidlyRewardDidOpenCallback(avidlyRewardDidOpenCallback)
                .addAvidlyRewardDidCloseCallback(avidlyRewardDidCloseCallback)
                .addAvidlyRewardDidAbandonCallback(avidlyRewardDidAbandonCallback)
                .addAvidlyRewardDidGivenCallback(avidlyBnousRewardDidGivenCallback)
                .showRewardAd(EventTag.GAME_FREE_MAIN);
        }
    }

    /// <summary>
    /// The button counts as cooling down while the saved expiry is still in the future, which
    /// excludes the case with no saved expiry (0 remaining). The countdown text shows only once the
    /// request count reaches the limit.
    /// </summary>
    private void setUI()
    {
        bool shouldShow = ADSABController.getInstance().shouldShowGameFreeMainAd();
        string saveDateStr = PlayerPrefs.GetString(LAST_FREE_GIFT_COOL_TIME, string.Empty);
        // The expiry is written with DateTime.ToString and read back with DateTime.TryParse, so both
        // sides rely on the device's current culture format. A value that no longer parses counts
        // as no saved expiry.
        if (string.IsNullOrEmpty(saveDateStr) || !DateTime.TryParse(saveDateStr, out mExpireDate))
        {
            mExpireDate = DateTime.Now;
        }
        int reqtimes = getDayFreeGiftReqTimes();


        TimeSpan cooldown = mExpireDate - DateTime.Now;
        isInCoolTime = (cooldown.TotalSeconds > 0);

        mFreeGiftBtn.gameObject.SetActive(!isInCoolTime && shouldShow);

        mCoolTimeText.gameObject.SetActive(isInCoolTime && shouldShow && reqtimes >= MAX_SHOW_COOL_TIMES);
        if (isInCoolTime && reqtimes >= MAX_SHOW_COOL_TIMES)
        {
            // Cancelling first keeps repeated setUI calls from stacking several one-second timers.
            CancelInvoke("coolTime");
            InvokeRepeating("coolTime", 0, 1);
        }
    }

    private void coolTime()
    {
        TimeSpan cooldown = mExpireDate - DateTime.Now;
        // Once the expiry is reached, setUI evaluates again: with no time left the label hides and
        // the button shows if the ad is allowed.
        if (cooldown.TotalSeconds <= 0)
        {
            setUI();
        }
        else
        {
            // Example: 299.5 s left formats as 00:04:59. Only the Hours, Minutes and Seconds parts
            // are shown.
            mCoolTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", cooldown.Hours, cooldown.Minutes, cooldown.Seconds);
        }
    }

    private void avidlyRewardDidOpenCallback(string id, string msg)
    {
        // Background music stops while the rewarded ad is open. The close, abandon and grant
        // callbacks restore sound through setupSound.
        AudioManager.instance.StopBGM();
    }

    private void avidlyRewardDidCloseCallback(string id, string msg)
    {
        CartoonMenuController.instance.setupSound();
    }

    private void avidlyRewardDidAbandonCallback(string id, string msg)
    {
        CartoonMenuController.instance.setupSound();
    }

    private void avidlyBnousRewardDidGivenCallback(string id, string msg)
    {
        // Adds one to the count stored under GAME_FREE_MAIN_AD_PLAY_TIME each time a reward is
        // granted.
        int todayPlayTimes = PlayerPrefs.GetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME, 0) + 1;
        PlayerPrefs.SetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME, todayPlayTimes);
        CartoonMenuController.instance.setupSound();
    }


    private void resultDayFreeGiftReqTimes(bool res)
    {
        // A failed request changes neither the count nor the expiry.
        if (!res)
        {
            return;
        }

        int reqTimes = PlayerPrefs.GetInt(ADSABController.DAY_FREE_GIFT_REQ_TIMES, 0) + 1;
        PlayerPrefs.SetInt(ADSABController.DAY_FREE_GIFT_REQ_TIMES, reqTimes);

        // Example: the third successful request makes reqTimes 3, so the expiry becomes now plus
        // 300 seconds. Each later success moves the expiry out again from the current time.
        if (reqTimes >= MAX_SHOW_COOL_TIMES)
        {
            DateTime date = DateTime.Now;
            date = date.AddSeconds(COOL_TIME);
            PlayerPrefs.SetString(LAST_FREE_GIFT_COOL_TIME, date.ToString());
        }

        setUI();
    }

    private int getDayFreeGiftReqTimes()
    {
        return PlayerPrefs.GetInt(ADSABController.DAY_FREE_GIFT_REQ_TIMES, 0);
    }
}
