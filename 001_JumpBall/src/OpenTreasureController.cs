/*
 * Drives the menu panel for crown-earned treasure chests, choosing which button set to show from
 * the saved crowns and the chest cooldown, and opening chests. Awake loads the chest prefabs and
 * Start draws the panel; the first LateUpdate plays any pending crown pop-ups, whose completion
 * redraws the panel. Opening a chest is two steps: a click spawns the chest and asks UserManager
 * to redeem it, and the result comes back through a callback to OpenTreasure. A bought chest skips
 * the click step and is spawned only once the buy result arrives. While the cooldown runs, a
 * one-second repeating timer refreshes the countdown text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenTreasureController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recent instance; UpdateCrownUI and PlayPopupAnim do nothing while
    /// it is null.
    /// </summary>
    public static OpenTreasureController Instance;
    static public bool needUpdateUI = false;
    /// <summary>
    /// Chest prefabs, overwritten in Awake by prefabs loaded by asset name. The asset name can
    /// differ from the field name, as Bronze loads "wooden".
    /// </summary>
    public GameObject Bronze, Silver, Gold, Magical, Spring;
    /// <summary>
    /// Crown slot images in crown order: crown1 shows mCrowns[0], crown2 mCrowns[1], crown3
    /// mCrowns[2].
    /// </summary>
    public Image crown1, crown2, crown3;

    public Button TreasureBt;
    public Image TreasureBtImage;
    public Button OpenBt;
    public Button TimeBt;
    public Button WaitBt;
    public Text CdText;
    public Image CDPop;
    public Text CDCount;

    public PlayMakerFSM lightFsm;

    /// <summary>
    /// Set on the first LateUpdate so the crown pop-ups play once for the life of this component.
    /// </summary>
    private bool didPlayPopAnimation;
    /// <summary>
    /// The chest spawned by the latest open or buy. The redeem callback opens it on success or
    /// closes it on failure.
    /// </summary>
    public GameObject CurrentTreasureObj;
    /// <summary>
    /// Must be set before BuyTreasureCallback runs, because only that value decides which chest
    /// prefab is spawned for a bought chest.
    /// </summary>
    public TreasureType lastBuyTreasureTypeType;

    void Awake()
    {
        Instance = this;
        // Prefabs are cached here so later Instantiate calls need no further asset lookups.
        Bronze = AssetLoader.Instance.GetPrefab("wooden");
        Silver = AssetLoader.Instance.GetPrefab("silver");
        Gold = AssetLoader.Instance.GetPrefab("golden");
        Magical = AssetLoader.Instance.GetPrefab("magical");
        Spring = AssetLoader.Instance.GetPrefab("spring");
    }
    // Use this for initialization
    void Start()
    {
        UpdateCrownUI();
        // The light effect starts only after the beginner phases are done; during them it starts
        // only when SetUIType picks gold, silver or bronze.
        if (UserManager.Instance.CheckIfBeginnersFinshed())
        {
            StartLightAnimation();
        }

        // Shows the cooldown pop-up only when the cooldown is still running and the ad test allows
        // the treasure-store ad.
        if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) > 0 && Ads.ADSABController.getInstance().shouldShowGameTreasureStoreAd())
        {
            TimeSpan delta = CrownAndTreasureManager.Instance.CoolDown - DateTime.Now;
            // Counts how many ads would clear the rest of the cooldown, rounding up. For example,
            // 250 seconds left with 100 seconds per ad gives 2.5, which shows as 3.
            CDCount.text = Mathf.CeilToInt((float)delta.TotalSeconds / SkinDao.Instance.ViewAdMinusLotteryCooldownSeconds).ToString();
            CDPop.gameObject.SetActive(true);
        }
    }

    void LateUpdate()
    {
        // Runs in LateUpdate rather than Start, so the crown slot images are already placed before
        // the pop-ups take their screen positions.
        if (!didPlayPopAnimation)
        {
            didPlayPopAnimation = true;
            PlayPopupAnim();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Shows the ad-count pop-up while the cooldown runs and the ad is allowed; otherwise it opens
    /// store tab 3.
    /// </summary>
    public void GoToSkinBtDidClicked()
    {
        if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) > 0 && Ads.ADSABController.getInstance().shouldShowGameTreasureStoreAd())
        {
            TimeSpan delta = CrownAndTreasureManager.Instance.CoolDown - DateTime.Now;
            CDCount.text = Mathf.CeilToInt((float)delta.TotalSeconds / SkinDao.Instance.ViewAdMinusLotteryCooldownSeconds).ToString();
            CDPop.gameObject.SetActive(true);
        }
        else
        {
            CartoonMenuController.instance.openStore(3);
        }
    }

    /// <summary>
    /// Null check so the pop-up can be hidden even when no pop-up image is assigned.
    /// </summary>
    void HiddenCDPop()
    {
        if (CDPop != null)
        {
            CDPop.gameObject.SetActive(false);
        }
    }


    public void ShowAd()
    {
        // Hides the pop-up before the ad starts, so it is not left on screen during or after the
        // ad.
        HiddenCDPop();
        Store.StoreSkinController.Instance.gameTreasureStoreAd();
    }

    public void WaitBtDidClicked()
    {
        CartoonMenuController.instance.openStore(3);
    }

    public void OpenDidClicked()
    {
        // In beginner phase 1 a gold chest is always spawned and redeemed through the newbie call,
        // whatever crowns are saved.
        if (UserManager.Instance.GetBeginnersCurrentPhase() == 1)
        {
            CurrentTreasureObj = Instantiate(Gold) as GameObject;
            TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
            thisTreasureController.InitTreasure(TreasureType.Gold);

            UserManager.Instance.NewbieTreasure(OpenTreasureCallback);
        }
        else
        {
            List<string> currentTypeList = new List<string>();
            // Reads the first three crowns, so at least three entries must exist. Each crown type
            // is sent as its enum value plus one, so an enum value of 0 is sent as "1".
            for (int i = 0; i < 3; i++)
            {
                string typeStr = ((int)CrownAndTreasureManager.Instance.mCrowns[i].mType + 1).ToString();
                currentTypeList.Add(typeStr);
            }

            // Only Gold, Silver and Bronze spawn a chest here. For any other result,
            // CurrentTreasureObj keeps its earlier value, but the redeem request is still sent.
            TreasureType thisTreasureType = CrownAndTreasureManager.Instance.GetTreasureType(CrownAndTreasureManager.Instance.mCrowns);
            if(thisTreasureType == TreasureType.Gold)
            {
                CurrentTreasureObj = Instantiate(Gold) as GameObject;
                TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                thisTreasureController.InitTreasure(thisTreasureType);
            }
            else if (thisTreasureType == TreasureType.Silver)
            {
                CurrentTreasureObj = Instantiate(Silver) as GameObject;
                TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                thisTreasureController.InitTreasure(thisTreasureType);
            }
            else if (thisTreasureType == TreasureType.Bronze)
            {
                CurrentTreasureObj = Instantiate(Bronze) as GameObject;
                TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                thisTreasureController.InitTreasure(thisTreasureType);
            }
            UserManager.Instance.RedeemTreasure(currentTypeList, OpenTreasureCallback);
        }
    }

    public void TreasureDidClicked()
    {
        OpenDidClicked();
    }

    /// <summary>
    /// Result handler for chests earned with crowns. It reuses the chest that OpenDidClicked
    /// already spawned.
    /// </summary>
    void OpenTreasureCallback(bool isOK, int addMoney, int addGem, DateTime coolDownTime, List<LotteryEntry> gotEntries)
    {
        OpenTreasure(isOK, addMoney, addGem, coolDownTime, gotEntries, false);
    }

    /// <summary>
    /// Result handler for bought chests. The chest is spawned only after the result arrives, using
    /// lastBuyTreasureTypeType.
    /// </summary>
    public void BuyTreasureCallback(bool isOK, int addMoney, int addGem, DateTime coolDownTime, List<LotteryEntry> gotEntries)
    {
        OpenTreasure(isOK, addMoney, addGem, coolDownTime, gotEntries, true);
    }

    void OpenTreasure(bool isOK, int addMoney, int addGem, DateTime coolDownTime, List<LotteryEntry> gotEntries, bool isBuy)
    {
        // The store is told the result first, on both success and failure.
        Store.StoreSkinController.Instance.onGemBuyCrownResult(isOK);
        if (isOK)
        {
            // if is not buy treasure process!
            if (!isBuy)
            {
                // On a redeem, the cooldown comes from the server result and is stored before the
                // UI reads it below.
                CrownAndTreasureManager.Instance.CoolDown = coolDownTime;

                TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                thisTreasureController.Open(gotEntries, addMoney, addGem);
                // Crowns are cleared after the chest opens, so the refreshed panel no longer sees
                // three crowns.
                CrownAndTreasureManager.Instance.ClearCrowns();
                // During beginner phase 2 the panel is not switched to the cooldown state.
                if (UserManager.Instance.GetBeginnersCurrentPhase() != 2)
                {
                    SetUIType(UIType.cd);
                }
                CartoonMenuController.instance.updateMyCoins();
                Store.StoreSkinController.Instance.loadStore();
                // Same check as in Start. The fresh cooldown may at once show how many ads would
                // clear it.
                if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) > 0 && Ads.ADSABController.getInstance().shouldShowGameTreasureStoreAd())
                {
                    TimeSpan delta = CrownAndTreasureManager.Instance.CoolDown - DateTime.Now;
                    CDCount.text = Mathf.CeilToInt((float)delta.TotalSeconds / SkinDao.Instance.ViewAdMinusLotteryCooldownSeconds).ToString();
                    CDPop.gameObject.SetActive(true);
                }
            }
            // if is buy treasure process
            else
            {
                // A buy shows a loading pop-up, and it is closed here before the chest animation
                // starts.
                PopupsManager.Instance.CloseLoadingPopup();
                // Each of the five chest types maps to its cached prefab. Any other value spawns
                // nothing, but the coins and store are still refreshed.
                if(lastBuyTreasureTypeType == TreasureType.Gold)
                {
                    CurrentTreasureObj = Instantiate(Gold) as GameObject;
                    TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                    thisTreasureController.InitTreasure(lastBuyTreasureTypeType);
                    thisTreasureController.Open(gotEntries, addMoney, addGem);
                }
                else if (lastBuyTreasureTypeType == TreasureType.Silver)
                {
                    CurrentTreasureObj = Instantiate(Silver) as GameObject;
                    TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                    thisTreasureController.InitTreasure(lastBuyTreasureTypeType);
                    thisTreasureController.Open(gotEntries, addMoney, addGem);
                }
                else if (lastBuyTreasureTypeType == TreasureType.Bronze)
                {
                    CurrentTreasureObj = Instantiate(Bronze) as GameObject;
                    TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                    thisTreasureController.InitTreasure(lastBuyTreasureTypeType);
                    thisTreasureController.Open(gotEntries, addMoney, addGem);
                }
                else if (lastBuyTreasureTypeType == TreasureType.Magical)
                {
                    CurrentTreasureObj = Instantiate(Magical) as GameObject;
                    TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                    thisTreasureController.InitTreasure(lastBuyTreasureTypeType);
                    thisTreasureController.Open(gotEntries, addMoney, addGem);
                }
                else if (lastBuyTreasureTypeType == TreasureType.Spring)
                {
                    CurrentTreasureObj = Instantiate(Spring) as GameObject;
                    TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                    thisTreasureController.InitTreasure(lastBuyTreasureTypeType);
                    thisTreasureController.Open(gotEntries, addMoney, addGem);
                }
                CartoonMenuController.instance.updateMyCoins();
                Store.StoreSkinController.Instance.loadStore(); // refresh store time limited item time
            }
            // Both the redeem and buy paths play the crack sound and update the rate condition
            // from the received entries.
            AudioManager.instance.playGameAudioWithName("2.CrackOpen_B",true);
            UserManager.Instance.updateRateConditionForChest(gotEntries); // call to userManager to set the condition for rate
        }
        else
        {
            // On failure, the network pop-up opens, and then either the spawned chest is closed
            // or, for a buy, the loading pop-up is closed.
            PopupsManager.Instance.OpenDisNetworkPopup(null);

            if (!isBuy)
            {
                TreasureController thisTreasureController = CurrentTreasureObj.GetComponentInChildren<TreasureController>();
                thisTreasureController.CloseTreasure();
            }
            else
            {
                PopupsManager.Instance.CloseLoadingPopup();
            }
        }
    }

    /// <summary>
    /// Chooses the panel state in priority order: a running cooldown wins, then exactly three
    /// crowns, and any other count shows the wait state.
    /// </summary>
    public void UpdateCrownUI()
    {
        if (Instance == null)
        {
            return;
        }
        int currentCrownCount = CrownAndTreasureManager.Instance.mCrowns.Count;
        if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) > 0)
        {
            SetUIType(UIType.cd);
        }
        else if (currentCrownCount == 3)
        {
            // Three gold crowns with no pending animation go straight to the gold state without
            // asking GetTreasureType.
            bool isThreeGold = true;
            for(int i = 0; i < 3; i++)
            {
                var thisCrown = CrownAndTreasureManager.Instance.mCrowns[i];
                if(thisCrown.mType != CrownType.Gold)
                {
                    isThreeGold = false;
                    break;
                }
                // A crown still waiting for its pop-up is treated as not there yet, so the panel
                // does not offer the chest early.
                if (thisCrown.needPlayAnimation)
                {
                    isThreeGold = false;
                    break;
                }
            }
            if (isThreeGold)
            {
                SetUIType(UIType.gold);
            }
            else
            {
                TreasureType thisTreasureType = CrownAndTreasureManager.Instance.GetTreasureType(CrownAndTreasureManager.Instance.mCrowns);
                if (thisTreasureType == TreasureType.Gold)
                {
                    SetUIType(UIType.gold);
                }
                else if (thisTreasureType == TreasureType.Silver)
                {
                    SetUIType(UIType.silver);
                }
                else if (thisTreasureType == TreasureType.Bronze)
                {
                    SetUIType(UIType.bronze);
                }
                else if (thisTreasureType == TreasureType.NeedPlayAnimation)
                {
                    SetUIType(UIType.wait);
                }
            }
        }
        else
        {
            SetUIType(UIType.wait);
        }
        UserManager.Instance.checkToShowRate();
        // The cooldown pop-up stays as it is while the cooldown runs and the ad is allowed; in
        // every other case it is hidden.
        if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) > 0 && Ads.ADSABController.getInstance().shouldShowGameTreasureStoreAd())
        {
            
        }
        else
        {
            HiddenCDPop();
        }
    }

    public void PlayPopupAnim()
    {
        if (Instance == null)
        {
            return;
        }
        List<Image> thisCrownListImage = new List<Image>();
        thisCrownListImage.Add(crown1);
        thisCrownListImage.Add(crown2);
        thisCrownListImage.Add(crown3);
        bool shouldPlayAnimation = false;

        // Only slots that hold a crown are checked, so having fewer than three crowns is handled.
        for (int i = 0; i < 3; i++)
        {
            if(CrownAndTreasureManager.Instance.mCrowns.Count >= i+1 && CrownAndTreasureManager.Instance.mCrowns[i].needPlayAnimation)
            {
                // The sprite path is built from the lower-cased type name, for example Gold gives
                // "UISprites/crown/Crown_goldCrown".
                string crownPath = "UISprites/crown/Crown_" + CrownAndTreasureManager.Instance.mCrowns[i].mType.ToString().ToLower() + "Crown";
                // The pop-up starts at the slot image's position at 0.2 scale. Its completion
                // callback redraws the panel, which then reveals the slot.
                PopupsManager.Instance.OpenBuySuccessPopup(string.Empty, crownPath, " ", thisCrownListImage[i].rectTransform.position, Vector3.one * 0.2f, () =>
                {
                    UpdateCrownUI();
                }, null, UIType.gold);
                // The flag is cleared and saved after each crown, so a pop-up is not shown again
                // after a restart.
                CrownAndTreasureManager.Instance.mCrowns[i].needPlayAnimation = false;
                CrownAndTreasureManager.Instance.Save(CrownAndTreasureManager.Instance.mCrowns);
                shouldPlayAnimation = true;
            }
        }

        // When a pop-up plays, the rate check runs later through UpdateCrownUI in its callback;
        // here it runs at once only when no pop-up was shown.
        if (!shouldPlayAnimation)
        {
            UserManager.Instance.checkToShowRate();
        }
    }

    void SetUIType(UIType type)
    {
        // Crown slots are refreshed on every state change, before the buttons are set.
        UpdateThreeCrownUI(type);
        switch (type)
        {
            // Gold is the only state that shows the open button. The silver and bronze states show
            // just the chest button, and a click on it still opens the chest.
            case UIType.gold:
                OpenBt.gameObject.SetActive(true);
                WaitBt.gameObject.SetActive(false);
                TreasureBt.gameObject.SetActive(true);
                TreasureBtImage.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_gold");
                TimeBt.GetComponent<Image>().color = Color.clear;
                CdText.gameObject.SetActive(false);
                StartLightAnimation();
                break;
            case UIType.silver:
                OpenBt.gameObject.SetActive(false);
                WaitBt.gameObject.SetActive(false);
                TreasureBt.gameObject.SetActive(true);
                TreasureBtImage.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_silver");
                TimeBt.GetComponent<Image>().color = Color.clear;
                CdText.gameObject.SetActive(false);
                StartLightAnimation();
                break;
            case UIType.bronze:
                OpenBt.gameObject.SetActive(false);
                WaitBt.gameObject.SetActive(false);
                TreasureBt.gameObject.SetActive(true);
                TreasureBtImage.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_bronze");
                TimeBt.GetComponent<Image>().color = Color.clear;
                CdText.gameObject.SetActive(false);
                StartLightAnimation();
                break;
            case UIType.wait:
                OpenBt.gameObject.SetActive(false);
                WaitBt.gameObject.SetActive(true);
                TreasureBt.gameObject.SetActive(false);
                WaitBt.image.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_waitTreasure");
                TimeBt.GetComponent<Image>().color = Color.clear;
                CdText.gameObject.SetActive(false);
                break;
            case UIType.cd:
                OpenBt.gameObject.SetActive(false);
                WaitBt.gameObject.SetActive(true);
                TreasureBt.gameObject.SetActive(false);
                WaitBt.image.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_cdTreasure");
                TimeBt.GetComponent<Image>().color = Color.black;
                CdText.gameObject.SetActive(true);

                // Cancelling first keeps repeated entries into the cooldown state down to a single
                // one-second timer.
                CancelInvoke("UpdateTimeUI");
                InvokeRepeating("UpdateTimeUI", 0, 1);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs every second while in the cooldown state. When the cooldown passes it redraws the
    /// panel, and otherwise it updates the countdown text.
    /// </summary>
    void UpdateTimeUI()
    {
        if (CrownAndTreasureManager.Instance.CoolDown.CompareTo(System.DateTime.Now) < 0)
        {
            UpdateCrownUI();
        }
        else
        {
            CdText.text = GetCdTimeFormatString();
        }
    }

    string GetCdTimeFormatString()
    {
        TimeSpan dt = CrownAndTreasureManager.Instance.CoolDown - System.DateTime.Now;
        // dt.Hours is the hours part of the span (0 to 23), so 1 day 2 h 3 min 4 s shows as
        // 02:03:04.
        string dtStr = string.Format("{0:D2}:{1:D2}:{2:D2}", dt.Hours, dt.Minutes, dt.Seconds);
        return dtStr;
    }

    void UpdateThreeCrownUI(UIType type)
    {
        List<Image> thisCrownListImage = new List<Image>();
        thisCrownListImage.Add(crown1);
        thisCrownListImage.Add(crown2);
        thisCrownListImage.Add(crown3);
        // A slot shows only when it holds a crown whose pop-up has already played.
        for (int i = 0; i < 3; i++)
        {
            if (CrownAndTreasureManager.Instance.mCrowns.Count >= i + 1)
            {
                if (!CrownAndTreasureManager.Instance.mCrowns[i].needPlayAnimation)
                {
                    thisCrownListImage[i].gameObject.SetActive(true);
                }
                else
                {
                    thisCrownListImage[i].gameObject.SetActive(false);
                }
            }
            else
            {
                thisCrownListImage[i].gameObject.SetActive(false);
            }
        }


        // Sprites are set for every saved crown by index into the three slot images, so this
        // expects at most three crowns.
        for (int i = 0; i < CrownAndTreasureManager.Instance.mCrowns.Count; i++)
        {
            CrownEntry ce = CrownAndTreasureManager.Instance.mCrowns[i];
            thisCrownListImage[i].sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_" + ce.mType.ToString().ToLower() + "Crown");
        }
    }

    /// <summary>
    /// Waits half a second, then uses iTween to scale the object to full size over half a second.
    /// </summary>
    IEnumerator CrownAnimation(GameObject obj)
    {
        yield return new WaitForSeconds(0.5f);
        iTween.ScaleTo(obj, new Vector3(1.0f, 1.0f, 1.0f), 0.5f);
    }

    public void StartLightAnimation()
    {
        // Sends the "Start" event to the assigned PlayMaker state machine, which runs the light
        // effect.
        lightFsm.SendEvent("Start");
    }
}
