/*
 * Drives a four-tab in-game store for skins, tiles, consumable items and crowns, shown as one UI
 * canvas. onOpen calls loadStore, which pulls fresh entries from SkinDao, filters them into
 * per-tab lists that the looped scroll views read by index, and refreshes the coin, gem and
 * crown-badge labels. Cell buttons call back in with a list index. The controller then opens a
 * purchase popup or a rewarded ad, and the popup or server result handlers reload the lists and
 * equip the new item. Equipped skin and tile ids, and comma-separated lists of rented and expired
 * item ids, are kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;
using UnityEngine.Purchasing;
using Ads;
using System.Collections.Generic;
using System.Text;

namespace Store {

public class StoreSkinController : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so other scripts reach whichever store instance woke last.
    /// </summary>
    public static StoreSkinController Instance;
    /// <summary>
    /// True from the moment a treasure-store ad reward asks the server for the lottery view until
    /// onGameTreasureStoreAdRes answers.
    /// </summary>
    public static bool sInPlayAdClDReq = false;
    /// <summary>
    /// Set true by onOpen and false by onBack.
    /// </summary>
    public static bool isStoreOpen = false;
    /// <summary>
    /// Filtered lists each scroll view reads by cell index; the onPurchase… and onSwitch… handlers
    /// index into them with the same numbers, so they must match what the views were last refreshed
    /// with.
    /// </summary>
    public System.Collections.Generic.List<SkinEntry> mSkinEntries = new System.Collections.Generic.List<SkinEntry>();
    public System.Collections.Generic.List<TileEntry> mTileEntries = new System.Collections.Generic.List<TileEntry>();
    public System.Collections.Generic.List<ItemEntry> mSyrunEntries = new System.Collections.Generic.List<ItemEntry>();
    public System.Collections.Generic.List<ItemEntry> mCrownEntries = new System.Collections.Generic.List<ItemEntry>();
    /// <summary>
    /// Id lookups taken from SkinDao on each load; only the syrup dictionary is cleared and
    /// refilled locally.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, SkinEntry> mIdToSkinEntreisDic = new System.Collections.Generic.Dictionary<string, SkinEntry>();
    public System.Collections.Generic.Dictionary<string, TileEntry> mIdToTileEntreisDic = new System.Collections.Generic.Dictionary<string, TileEntry>();
    public System.Collections.Generic.Dictionary<string, ItemEntry> mIdToSyrunEntreisDic = new System.Collections.Generic.Dictionary<string, ItemEntry>();
    public System.Collections.Generic.Dictionary<string, ItemEntry> mIdToCrownEntreisDic = new System.Collections.Generic.Dictionary<string, ItemEntry>();
    public Text mCoinText;
    public Text mGmsText;
    public Text mSyrupRefrsehTimeText;
    public Text mTitleText;
    public Text mAvaliablePurchaseCrownNumText;
    public LoopScrollRect mLoopScrollRect;
    public LoopScrollRect mLoopSyrupScrollRect;
    public LoopScrollRect mLoopTileScrollRect;
    public LoopScrollRect mLoopCrownScrollRect;
    public Button[] tabBtns;
    public LoopScrollRect[] tabScrollRects;
    public Image mCurTabBg;
    public Image mTabContainerBg;
    public Image mGemsIcon;
    public Image mCoinsIcon;
    public Image mAvaliablePurchaseCrownNumImg;
    public Image[] tabImages;
    public GameObject mTabContainer;
    public GameObject mSyrupTimeArea;
    public GameObject mSyrupTime;
    public GameObject backBtn;
    private bool hasInited = false;
    private int mPurchaseItemNum = 0;
    private int tabNum;
    private PlayMakerFSM[] pms;
    /// <summary>
    /// Half the width of one tab button in local UI units; tab positions and the selection
    /// highlight are computed in multiples of it.
    /// </summary>
    private static float TAB_HALF_WIDTH = 56.75f;
    private ScrollSkinItemIndexCallback[] skinsCallbacks;
    /// <summary>
    /// Localisation keys for the title, indexed by tab number, so there must be one per tab button.
    /// </summary>
    private string[] TITLE_KEYS = {"^STORE_SKIN", "^STORE_TILE", "^STORE_COLOR", "^STORE_CROWN"};
    /// <summary>
    /// PlayerPrefs keys whose values are comma-separated item id lists, read and written by the
    /// helpers at the end of the class.
    /// </summary>
    public static string EXPIRED_ITEM_ID = "_expireItemIds";
    public static string TIME_LIMIT_ITEM_ID = "_timeLimitItemIds";
    private PurchaseCrownPopup mPurchaseCrownPopup;
	private bool IS_IPX = false;
	private bool IS_GAME_SCENE = false;

	void Awake() 
	{
        // Only the instance is published here; UI wiring waits for Start, where the serialized
        // references are used.
        Instance = this;
	}

    
    /// <summary>
    /// Tab listeners capture constant indexes, so the four buttons always map to tabs 0 to 3 in
    /// array order.
    /// </summary>
    void Start () {
		loadCoins ();
		// Both flags are read once here and kept for the lifetime of the component.
		IS_IPX = ConfigManager.Instance.isIPhoneX;
		    
        tabBtns [0].onClick.AddListener(() => {onSwitchTab(0);});
        tabBtns [1].onClick.AddListener(() => {onSwitchTab(1);});
        tabBtns [2].onClick.AddListener(() => {onSwitchTab(2);});
        tabBtns [3].onClick.AddListener(() => {onSwitchTab(3);});

		string curScene = SceneManager.GetActiveScene().name;
		IS_GAME_SCENE = curScene == "Arvin";
		if (IS_GAME_SCENE) {
			RectTransform tabContainerRT = mTabContainer.gameObject.GetComponent<RectTransform> ();
			// In the "Arvin" scene the fourth tab is hidden. The container shrinks by one full
			// tab width (2 * 56.75 = 113.5), and each button moves right by a half width so the
			// three remaining tabs stay centred.
			tabContainerRT.sizeDelta =new Vector2(tabContainerRT.sizeDelta.x-2*TAB_HALF_WIDTH,tabContainerRT.sizeDelta.y);
			tabContainerRT = mTabContainerBg.gameObject.GetComponent<RectTransform> ();
			tabContainerRT.sizeDelta =new Vector2(tabContainerRT.sizeDelta.x-2*TAB_HALF_WIDTH,tabContainerRT.sizeDelta.y);
			for (int i = 0; i < tabBtns.Length; i++) {
				Vector3 btnLocalPos = tabBtns [i].transform.localPosition;
				tabBtns [i].transform.localPosition = new Vector3 (btnLocalPos.x+TAB_HALF_WIDTH,btnLocalPos.y,btnLocalPos.z);
			}
			Vector3 curTabBgLocalPos = mCurTabBg.transform.localPosition;
			mCurTabBg.transform.localPosition = new Vector3 (curTabBgLocalPos.x+TAB_HALF_WIDTH,curTabBgLocalPos.y,curTabBgLocalPos.z);
			tabBtns [3].gameObject.SetActive (false);
		}
		// Runs in every scene, after the tab layout adjustment above.
		setIPXTab ();
	}
	/// <summary>
	/// Resizes each tab's scroll view so its width keeps the screen's aspect ratio against a
	/// 750-unit height. The product is computed in int before becoming a float, so the result is
	/// truncated: a 1125 x 2436 screen gives 843750 / 2436 = 346.
	/// </summary>
	private void setIPXTab(){
		for (int i = 0; i < tabScrollRects.Length; i++) {
			RectTransform loopScrollRT = tabScrollRects [i].gameObject.GetComponent<RectTransform> ();
			loopScrollRT.sizeDelta = new Vector2 (Screen.width*750 / Screen.height, loopScrollRT.sizeDelta.y);
		}
	}

    /// <summary>
    /// Slides every tab's scroll view into place with a tween: the chosen tab to x = 0, the others
    /// 2500 units left or right per tab of distance, keeping each view's current y. With index 1,
    /// tab 0 goes to -2500 and tab 3 to +5000. The loop runs over tabBtns but indexes
    /// tabScrollRects, so both arrays need the same length.
    /// </summary>
    public void onSwitchTab(int index) {
        onCoolTimeRefreshItem(index);
        for(int i = 0; i < tabBtns.Length; i++) {
			Vector3 ajustPos = new Vector3 (0,tabScrollRects[i].transform.localPosition.y,0);
            if(index == i) {
				iTweenMoveTo(tabScrollRects[i].gameObject, Vector3.zero+ajustPos );
            } else if(index < i) {
				iTweenMoveTo(tabScrollRects[i].gameObject, Vector3.zero + Mathf.Abs(index - i) * new Vector3(2500, 0, 0)+ajustPos );
            } else {
				iTweenMoveTo(tabScrollRects[i].gameObject, Vector3.zero - Mathf.Abs(index - i) * new Vector3(2500, 0, 0)+ajustPos );
            }
        }
		// The highlight sits at odd multiples of the half width: tab 0 at -3 x 56.75 = -170.25 and
		// tab 3 at +170.25. In the game scene every tab was shifted right by one half width in
		// Start, so the same shift is added here.
		iTweenMoveTo(mCurTabBg.gameObject, new Vector3((-3 + index * 2)*TAB_HALF_WIDTH + (IS_GAME_SCENE?TAB_HALF_WIDTH:0), 0, 0));
        // Remembered so ShowBeginnerGuide can tell which tab's cells to point at.
        tabNum = index;

        
    }
    public void showSyrupTipPopup() {
    }
    private  void onCoolTimeRefreshItem(int index) {
        // Throws if index is outside TITLE_KEYS, so only 0 to 3 are valid tab numbers.
        mTitleText.text = Honeti.I18N.instance.getValue(TITLE_KEYS[index]);
    }
    /// <summary>
    /// Shows the time left until SkinDao's next refresh, held as a Unix time in milliseconds. The
    /// millisecond gap is truncated to whole seconds and multiplied by 10,000,000 ticks per second.
    /// A gap of 3,723,500 ms becomes 3723 s, shown as 01h 02min 03s.
    /// </summary>
    private void updateSyrupCoolTimeText() {
        TimeSpan timespan = DateTime.UtcNow - new DateTime(1970, 1, 1);
        TimeSpan nextTime = new TimeSpan(((long)(SkinDao.Instance.NextUpdateAvailableItemsMsTime - timespan.TotalMilliseconds) / 1000) * 10000000);
        mSyrupRefrsehTimeText.text = string.Format(Honeti.I18N.instance.getValue("^TITLE_NEW_TIME_COLOR") + "{0:D2}h {1:D2}min {2:D2}s",
                                    nextTime.Hours,
                                    nextTime.Minutes,
                                    nextTime.Seconds);
        // Once the refresh time has passed, the countdown area is hidden rather than showing a
        // zero or negative time.
        if (SkinDao.Instance.NextUpdateAvailableItemsMsTime - timespan.TotalMilliseconds <= 0) {
            mSyrupTime.SetActive(false);
        } else {
            mSyrupTime.SetActive(true);
        }
    }

    /// <summary>
    /// Moves a local position over 0.4 s with no looping. A newer MoveTo on the same object, as
    /// happens when tabs are tapped quickly, lets iTween handle the overlap.
    /// </summary>
    private void iTweenMoveTo(GameObject obj, Vector3 position) {
        System.Collections.Hashtable dataTable = new System.Collections.Hashtable();

        dataTable.Add ("time", 0.4f);
        dataTable.Add ("loopType","none");
        dataTable.Add("position", position);
        dataTable.Add("islocal", true);
		iTween.MoveTo (obj, dataTable);
    }

    //震动
    private void iTweenShake(GameObject obj, double x, double y, double z) {
        System.Collections.Hashtable dataTable = new System.Collections.Hashtable();
        dataTable.Add ("time", 0.6f);
        dataTable.Add ("loopType","none");
        dataTable.Add("x", x);
        dataTable.Add("y", y);
        dataTable.Add("z", z);
        dataTable.Add("islocal", true);
        // iTween calls onupdate by method name on the onupdatetarget object, so onShakeUpdate must
        // keep that name even though it is empty.
        dataTable.Add("onupdate", "onShakeUpdate");
        dataTable.Add("onupdatetarget", this.gameObject);
        iTween.ShakePosition(obj, dataTable);
    }

    void onShakeUpdate() {
    }

    private void iTweenScaleTo(GameObject obj, Vector3 scale) {
        System.Collections.Hashtable dataTable = new System.Collections.Hashtable();

        dataTable.Add ("time", 0.6f); 
        dataTable.Add ("loopType","none");
        dataTable.Add("scale", scale);
        dataTable.Add("islocal", true);
        iTween.ScaleTo(obj, dataTable);
    }
    /// <summary>
    /// Counts a label up visibly over several frames, then resyncs it with the stored balances.
    /// </summary>
    private void jumpNumber(Text text, int start, int end) {
        StartCoroutine(IEJumpNumber(text, start, end));
    }

    /// <summary>
    /// One step per frame, about 0.6 s at the 1/30 s frame time the step count assumes. Integer
    /// division keeps each step whole and stops short of end: with 18 steps, 100 to 190 shows 100,
    /// 105, ..., 185.
    /// </summary>
    IEnumerator IEJumpNumber(Text text, int start, int end) {
        int deltaNum = end - start;
        float waitTime = 0.5f / 15;
        int waitNum = (int)(0.6f / waitTime);
        for (int i = 0; i < waitNum; i++) {
            text.text = (start + i * deltaNum / waitNum).ToString();
            yield return null;
        }
		// Writes the real balances once counting ends, so the label ends on the stored value
		// rather than the last interpolated one.
		loadCoins ();
        StopCoroutine(IEJumpNumber(text, start, end));
    }

    /// <summary>
    /// The crown badge is hidden at zero and shows "99+" for anything above 99.
    /// </summary>
    private void loadCoins() {
        mCoinText.text = UserDao.Instance.MoneyInt.ToString();
        mGmsText.text = UserDao.Instance.Gems.ToString();
        int buyableCrownNum = getAvaliablePurchaseCrowns();
        mAvaliablePurchaseCrownNumImg.gameObject.SetActive(buyableCrownNum > 0);
        mAvaliablePurchaseCrownNumText.text = buyableCrownNum > 99 ? "99+" : buyableCrownNum.ToString();
    }

    /// <summary>
    /// The menu scene's own coin display is updated only in that scene, because
    /// CartoonMenuController.instance is assumed to exist there.
    /// </summary>
    private void loadOtherCoins() {
        if(SceneManager.GetActiveScene().name.Equals("CartoonMenu")) {
            CartoonMenuController.instance.updateMyCoins();
        }
    }
    /// <summary>
    /// Estimates how many treasure crowns the player could buy by spending coins and gems greedily
    /// in list order, skipping entries not on display or not of ItemType "treasure". With 250
    /// coins, a coin crown priced 100 counts 2 and leaves 50, then one priced 40 counts 1 and
    /// leaves 10, giving 3. Prices are divisors, so each priced entry needs a non-zero price.
    /// </summary>
    public int getAvaliablePurchaseCrowns() {
        int coins = UserDao.Instance.MoneyInt;
        int gems = UserDao.Instance.Gems;
        int coinBuyNum = 0;
        int gemBuyNum = 0;
        for (int i = 0; i < SkinDao.Instance.CrownCount; i++) {
            ItemEntry itemEntry = SkinDao.Instance.CrownEntries[i];
            if (!itemEntry.isDisplayEnable || !itemEntry.ItemType.Equals("treasure"))
                continue;

            if(itemEntry.Type == (int)CrownType.COINS && coins > 0) {
                int num = coins / (int)itemEntry.Price;
                coinBuyNum += num;
                coins -= num * itemEntry.Price;
            } else if(itemEntry.Type == (int)CrownType.GEMS && gems > 0) {
                int num = gems / itemEntry.GemsPrice;
                gemBuyNum += num;
                gems -= num * itemEntry.GemsPrice;
            }
        }
        return coinBuyNum + gemBuyNum;
    }

    /// <summary>
    /// Clears pending IAP initialisation listeners first, then rebuilds all four tab lists and the
    /// balance labels from SkinDao and UserDao.
    /// </summary>
    public void loadStore() {
        IAPButtonStoreManager.Instance.ClearInitialCompleteEvent();
        loadSkins();
        loadTiles();
        loadItems();
        loadCrowns();
        loadCoins();

        if (!hasInited) {
            hasInited = true;
        }
    }

    /// <summary>
    /// Rented (time-limited) skins are also recorded in the time-limit id list as a side effect of
    /// loading.
    /// </summary>
    public void loadSkins() {
        SkinDao.Instance.LoadSkins();
        mSkinEntries.Clear();
        for (int i = 0; i < SkinDao.Instance.SkinCount; i++) {
            SkinEntry item = SkinDao.Instance.SkinEntries[i];
            bool isSyrupSkin = UserDao.Instance.GetOwnedItemType(item.Id) == OwnedItemType.RentTimeLimit;
            bool hasOwned = UserDao.Instance.hasOwned(item.Id);
            if(isSyrupSkin) {
                addExpiredOrTimeLimitItemId(item.Id, true);
            }
            bool suitUnowned = item.Suit && !hasOwned;
            bool isTimeLimit = isSyrupSkin;
            bool orignalSuit = !item.Suit;
            // A displayable skin is listed if it is not a suit, is a suit the player does not own,
            // or is rented. Owned suits that are not rented therefore drop out of the list.
            if (suitUnowned || isTimeLimit || orignalSuit) {
                if (item.isDisplayEnable) {
                    mSkinEntries.Add(item);
                }
            }
        }
        // totalCount must be set before RefreshCells so the view creates or clears cells for the
        // new count.
        mIdToSkinEntreisDic = SkinDao.Instance.IdToSkinEntreisDic;
        mLoopScrollRect.totalCount = mSkinEntries.Count;
        mLoopScrollRect.RefreshCells();
    }

    /// <summary>
    /// Same flow as loadSkins without the suit filter: every displayable tile is listed, and rented
    /// ones are noted in the time-limit list.
    /// </summary>
    public void loadTiles() {
        SkinDao.Instance.LoadSkins();
        mTileEntries.Clear();
        for (int i = 0; i < SkinDao.Instance.TileCount; i++) {
            TileEntry item = SkinDao.Instance.TileEntries[i];
            bool isSyrupSkin = UserDao.Instance.GetOwnedItemType(item.Id) == OwnedItemType.RentTimeLimit;
            if (isSyrupSkin) {
                addExpiredOrTimeLimitItemId(item.Id, true);
            }
            if (item.isDisplayEnable) {
                mTileEntries.Add(item);
            }
        }
        mIdToTileEntreisDic = SkinDao.Instance.IdToTileEntreisDic;
        mLoopTileScrollRect.totalCount = mTileEntries.Count;
        mLoopTileScrollRect.RefreshCells();
    }

    /// <summary>
    /// Merges game props and items into one list, game props first. With 3 game props and 5 items,
    /// indexes 0 to 2 are GamePropEntries[0..2] and 3 to 7 are ItemEntries[0..4]. In the merged
    /// dictionary, game-prop entries are copied last and so win on a duplicate id.
    /// </summary>
    public void loadItems() {
        SkinDao.Instance.LoadSkins();
        mSyrunEntries.Clear();
        mIdToSyrunEntreisDic.Clear();
        for(int i = 0; i < SkinDao.Instance.ItemCount + SkinDao.Instance.GamePropCount; i++) {
            ItemEntry itemEntry = i < SkinDao.Instance.GamePropCount ? SkinDao.Instance.GamePropEntries[i] : SkinDao.Instance.ItemEntries[i - SkinDao.Instance.GamePropCount];
            if (itemEntry.isDisplayEnable) {
                mSyrunEntries.Add(itemEntry);
            }
        }
        foreach (var pair in SkinDao.Instance.IdToItemEntreisDic) {
            mIdToSyrunEntreisDic[pair.Key] = pair.Value;
        }
        foreach (var pair in SkinDao.Instance.IdToToGamePropEntreisDic) {
            mIdToSyrunEntreisDic[pair.Key] = pair.Value;
        }

        mLoopSyrupScrollRect.totalCount = mSyrunEntries.Count;
        mLoopSyrupScrollRect.RefreshCells();
    }

    public void loadCrowns() {
        SkinDao.Instance.LoadSkins();
        mCrownEntries.Clear();
        for (int i = 0; i < SkinDao.Instance.CrownCount; i++) {
            ItemEntry itemEntry = SkinDao.Instance.CrownEntries[i];
            if (itemEntry.isDisplayEnable) {
                mCrownEntries.Add(itemEntry);
            }
        }
        mIdToCrownEntreisDic = SkinDao.Instance.IdToCrownEntreisDic;
        mLoopCrownScrollRect.totalCount = mCrownEntries.Count;
        mLoopCrownScrollRect.RefreshCells();
    }

    /// <summary>
    /// RefillCells(0) rebuilds each view starting from its first entry, putting all tabs back at
    /// the top.
    /// </summary>
    private void scrollToStart() {
        mLoopScrollRect.RefillCells(0);
        mLoopSyrupScrollRect.RefillCells(0);
        mLoopTileScrollRect.RefillCells(0);
        mLoopCrownScrollRect.RefillCells(0);
    }

    /// <summary>
    /// Starts the animation on the tapped skin cell and stops it on the others, then opens the
    /// purchase popup. The cell is found by subtracting the view's first visible index from the
    /// data index, which assumes child order matches cell order. The entry needs at least one
    /// skill, since Skills[0] is read without a check.
    /// </summary>
    public void onPurchase(int index) {
        SkinEntry entry = mSkinEntries[index];

        ScrollSkinItemIndexCallback[] pScrollSkinItems = mLoopScrollRect.gameObject.GetComponentsInChildren<ScrollSkinItemIndexCallback>();
        for (int k=0; k<pScrollSkinItems.Length; k++) {
            
            if (k == index - mLoopScrollRect.itemTypeStart) {
                pScrollSkinItems[k].startAnim();
            }
            else {
                pScrollSkinItems[k].stopAnim();
            }
        }

        PopupsManager.Instance.OpenPurchasePopup(entry.Id, entry.Skills[0].Id, purchaseCancel, purchaseResult);
    }

    public void onPurchaseTile(int index) {
        TileEntry entry = mTileEntries[index];
        // Unlike skins, a tile with no skills passes an empty skill id.
        PopupsManager.Instance.OpenPurchaseTilePopup(entry.Id, entry.Skills.Count > 0 ? entry.Skills[0].Id : string.Empty, purchaseTileCancel, purchaseTileResult);

    }


    public void onPurchaseSyrug(int index) {
        ItemEntry entry = mSyrunEntries[index];
        // The popup reports the chosen quantity through currentPurchasedItemNum, which the success
        // popup later shows.
        PopupsManager.Instance.OpenPurchaseSyrupPopup(entry.Id, purchaseSyrupCancel, purchaseSyrupResult, currentPurchasedItemNum);
    }

    public void onGemPurchaseCrown(int index) {
        ItemEntry entry = mCrownEntries[index];
        // The popup is kept so onGemBuyCrownResult can close it once the result arrives.
        mPurchaseCrownPopup = PopupsManager.Instance.OpenPurchaseCrownPopup(entry.Id, onGemBuyCrownCancel, onGemBuyCrownResult);
    }

    public void onPurchaseCoins(int index) {
        ItemEntry entry = mCrownEntries[index];
        mPurchaseCrownPopup = PopupsManager.Instance.OpenPurchaseCrownPopup(entry.Id, purchaseCoinsCancel, onPurchaseCoinsResult);
    }

    public void onPurchaseGameProp(int index) {
        ItemEntry entry = mCrownEntries[index];
        // Shares the crown list and mPurchaseCrownPopup with the two methods above; no cancel
        // callback is given for this flow.
        mPurchaseCrownPopup = PopupsManager.Instance.OpenPurchaseCrownPopup(entry.Id, null, null, onPurchaseGamePropResult, currentPurchasedItemNum);
    }

    public void onOpenCrown(int index) {
        ItemEntry entry = mSyrunEntries[index];
        // Opening is delegated entirely to OpenTreasureController.
        OpenTreasureController.Instance.OpenDidClicked();
    }

    public void onGemBuyCrownResult(bool res) {
        if (mPurchaseCrownPopup != null) {
            mPurchaseCrownPopup.Close();
        }
    }

    public void onGemBuyCrownCancel() {

    }

    public void onIAPPurchase(int index) {
        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
    }

    /// <summary>
    /// While a restore is running, the loading popup is left open for the restore flow to close.
    /// The old gem count is parsed from the label, and a failed parse leaves 0, so the count-up and
    /// shake only play when the stored gems exceed what was displayed.
    /// </summary>
    public void onIAPBuyResult(bool res, PurchaseFailureReason reason) {
        
        if (!CartoonMenuController.isRestoring)
            PopupsManager.Instance.CloseLoadingPopup();
        if (res) {
            int origin;
            int.TryParse(mGmsText.text.ToString(), out origin);
            int current = UserDao.Instance.Gems;
            if (current > origin) {
                AudioManager.instance.PlayGem();
                jumpNumber(mGmsText, origin, current);
                iTweenShake(mGemsIcon.gameObject, 0f, 10, 0);
            }
            loadCrowns();
            loadOtherCoins();
        } else {
            // A purchase cancelled by the user fails silently; any other failure reason shows the
            // network error alert.
            if (reason != PurchaseFailureReason.UserCancelled) {
                PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"),null);
            }
        }
    }

    /// <summary>
    /// Callbacks are chained onto the ad helper before showing. The open, close and abandon
    /// handlers only pause or restore sound, while the given handler asks the server for the
    /// reward.
    /// </summary>
    public void ILikeAds(int index) {
        ADSHelper.getInstance().addAvidlyRewardDidOpenCallback(avidlyRewardDidOpenCallback)
            .addAvidlyRewardDidCloseCallback(avidlyRewardDidCloseCallback)
            .addAvidlyRewardDidAbandonCallback(avidlyRewardDidAbandonCallback)
            .addAvidlyRewardDidGivenCallback(avidlySkinNoCoinRewardDidGivenCallback).showRewardAd (EventTag.SKIN_NO_COIN_REWARD_AD, string.Empty);
    }
    public void avidlyRewardDidOpenCallback(string id, string msg) {
        AudioManager.instance.StopBGM();
    }

    public void avidlyRewardDidCloseCallback(string id, string msg) {
        CartoonMenuController.instance.setupSound ();
    }

    public void avidlyRewardDidAbandonCallback(string id, string msg) {
        CartoonMenuController.instance.setupSound ();
    }

    /// <summary>
    /// After the reward, the server call's result goes to OnViewAdGameCompleteDelegate, which
    /// closes the loading popup opened here.
    /// </summary>
    public void avidlySkinNoCoinRewardDidGivenCallback(string id, string msg) {
        CartoonMenuController.instance.setupSound ();
        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
        UserManager.Instance.AdGameView(OnViewAdGameCompleteDelegate);
    }
    /// <summary>
    /// Counts treasure-store ads watched in PlayerPrefs, incremented before the server request is
    /// sent.
    /// </summary>
    public void avidlyGTSRewardDidGivenCallback(string id, string msg)
    {
        PopupsManager.Instance.OpenLoadingPopup(string.Empty);
        int playTime = PlayerPrefs.GetInt(ADSABController.GAME_TREASURE_STORE_AD_PLAY_TIME, 0);
        playTime += 1;
        PlayerPrefs.SetInt(ADSABController.GAME_TREASURE_STORE_AD_PLAY_TIME, playTime);
        CartoonMenuController.instance.setupSound ();
        sInPlayAdClDReq = true;
        loadCrowns();
        UserManager.Instance.ViewLotteryAd(onGameTreasureStoreAdRes);
    }
    /// <summary>
    /// On success, the server's cooldown time is stored and both the crown list and the treasure UI
    /// are redrawn to reflect it.
    /// </summary>
    private void onGameTreasureStoreAdRes(bool res, DateTime coolDownTime)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        sInPlayAdClDReq = false;
        if (res)
        {
            CrownAndTreasureManager.Instance.CoolDown = coolDownTime;
            loadCrowns();
            OpenTreasureController.Instance.UpdateCrownUI();
        }
    }
    public void gameTreasureStoreAd()
    {
        ADSHelper.getInstance().addAvidlyRewardDidOpenCallback(avidlyRewardDidOpenCallback)
            .addAvidlyRewardDidCloseCallback(avidlyRewardDidCloseCallback)
            .addAvidlyRewardDidAbandonCallback(avidlyRewardDidAbandonCallback)
            .addAvidlyRewardDidGivenCallback(avidlyGTSRewardDidGivenCallback).showRewardAd(EventTag.GAME_TREASURE_STORE, string.Empty);
    }
    public void OnViewAdGameCompleteDelegate(bool isOK,int gotCoins) {
        PopupsManager.Instance.CloseLoadingPopup();
        if (isOK) {
            loadCoins();
        } else {
            //网络异常
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"),null);
        }
    }

    /// <summary>
    /// The ad tag carries the item id after a comma; the given-reward callbacks split on ',' and
    /// take the second part, so ids must not contain commas.
    /// </summary>
    public void onAdPurchase(int index) {
        SkinEntry entry = mSkinEntries[index];

        ADSHelper.getInstance().addAvidlyRewardDidGivenCallback(avidlySkinRewardDidGivenCallback).showRewardAd(EventTag.SKIN_REWARD_AD + "," + entry.Id, string.Empty);
    }


    public void onAdPurchaseTile(int index) {
        TileEntry entry = mTileEntries[index];

        ADSHelper.getInstance().addAvidlyRewardDidGivenCallback(avidlyTileRewardDidGivenCallback).showRewardAd(EventTag.TILE_REWARD_AD + "," + entry.Id, string.Empty);
    }

    public void onAdPurchaseSyrug(int index) {
        ItemEntry entry = mSyrunEntries[index];
        ADSHelper.getInstance().addAvidlyRewardDidGivenCallback(avidlySyrupRewardDidGivenCallback).showRewardAd(EventTag.ITEM_REWARD_AD + "," + entry.Id, string.Empty);
    }

    public void onAdPurchaseCrown(int index) {

    }

    /// <summary>
    /// Expects id in the "tag,itemId" form built by onAdPurchase; the loading popup opened here is
    /// closed by OnViewSkinAdCompleteDelegate.
    /// </summary>
    public void avidlySkinRewardDidGivenCallback(string id, string msg) {
        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
        UserManager.Instance.ViewSkinAd(id.Split(new char[] { ',' })[1], OnViewSkinAdCompleteDelegate);
    }

    public void avidlyTileRewardDidGivenCallback(string id, string msg) {
        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
        UserManager.Instance.ViewSkinAd(id.Split(new char[] { ',' })[1], OnViewTileAdCompleteDelegate);
    }

    public void avidlySyrupRewardDidGivenCallback(string id, string msg) {
        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
        UserManager.Instance.ViewSkinAd(id.Split(new char[] { ',' })[1], OnViewSyrupAdCompleteDelegate);
    }

    /// <summary>
    /// If the ad unlocked the skin, it is equipped and celebrated. Otherwise the list is reloaded
    /// so the cell reflects the new ad-view state.
    /// </summary>
    private void OnViewSkinAdCompleteDelegate(bool isOK, string viewSkinId, int skinAdViewCount, bool isSkinOwned) {
        PopupsManager.Instance.CloseLoadingPopup();
        if (isOK) {
            loadCoins();
            //switch skin
            if (isSkinOwned) {
                onSwitchSkin(viewSkinId);
                PopupsManager.Instance.OpenBuySuccessPopup(viewSkinId, "UISprites/skins/skin" + viewSkinId);
            } else {
                loadSkins();
            }
        } else {
            //网络异常
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"),null);
        }
    }

    private void OnViewTileAdCompleteDelegate(bool isOK, string viewSkinId, int skinAdViewCount, bool isSkinOwned) {
        PopupsManager.Instance.CloseLoadingPopup();
        if (isOK) {
            loadCoins();
            //switch skin
            if (isSkinOwned) {
                onSwitchTile(viewSkinId);
            } else {
                loadTiles();
            }
        } else {
            //网络异常
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
    }

    private void OnViewSyrupAdCompleteDelegate(bool isOK, string viewSkinId, int skinAdViewCount, bool isSkinOwned) {
        PopupsManager.Instance.CloseLoadingPopup();
        if (isOK) {
            loadCoins();
            //switch skin
            if (isSkinOwned) {
                onUseSyrug(viewSkinId);
            } else {
                loadItems();
            }
        } else {
            //网络异常
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
    }

    /// <summary>
    /// Equips the skin at a list index. If the entry is flagged Cur, the purchase popup also opens.
    /// The wear report uses category 0 for skins and 1 for tiles, with flag 0 for rented and 1
    /// otherwise.
    /// </summary>
    public void onSwitchSkin(int index) {
        SkinEntry entry = mSkinEntries[index];
        onSwitchSkin(entry.Id);
        if (entry.Cur) {
            onPurchase(index);
        }
        BaseScrollIndexCallback.reportItemWear(0, entry.Id, UserDao.Instance.GetOwnedItemType(entry.Id) == OwnedItemType.RentTimeLimit ? 0 : 1);
    }

    public void onSwitchTile(int index) {
        TileEntry entry = mTileEntries[index];
        onSwitchTile(entry.Id);
        if (entry.Cur) {
            onPurchaseTile(index);
        }
        BaseScrollIndexCallback.reportItemWear(1, entry.Id, UserDao.Instance.GetOwnedItemType(entry.Id) == OwnedItemType.RentTimeLimit ? 0 : 1);
    }

    public void onUseSyrug(string id) {
    }

    /// <summary>
    /// The equipped id is persisted first, and loadSkins then rebuilds the list. Each scene
    /// controller that exists is told to update its model.
    /// </summary>
    public void onSwitchSkin(string skinId) {
        PlayerPrefs.SetString(CartoonMenuController.PREFS_MYC_SKIN_KEY, skinId);
        loadSkins();
        if (CartoonMenuController.instance != null) {
            CartoonMenuController.instance.setSkin(skinId);
        }
        if (CreateRoomController.instance != null) {
            CreateRoomController.instance.setSkin(skinId);
        }
        
        updateBottomImage(0, skinId);
    }


    /// <summary>
    /// Tiles only persist the id and reload the list; no scene controller is notified.
    /// </summary>
    public void onSwitchTile(string id) {
        PlayerPrefs.SetString(CartoonMenuController.PREFS_MYC_TILE_KEY, id);
        loadTiles();

        updateBottomImage(1, id);
    }

    private void updateBottomImage(int index, string id) {
    }

    /// <summary>
    /// isStoreOpen is cleared before anything else. When a menu or room canvas exists, its move
    /// animations run and the canvas is pushed back after 0.8 s, matching the Invoke delay.
    /// Otherwise it is pushed back at once. A canvas already at sorting order -2 makes this throw
    /// before any of that runs.
    /// </summary>
    public void onBack() 
	{
        isStoreOpen = false;
        if (GetComponent<Canvas>().sortingOrder==-2) { 
            throw new Exception();
        }
        if (CartoonMenuCanvasUIController.instance != null) 
		{
            if(CartoonMenuController.instance.modelController != null) 
			{
                 CartoonMenuController.instance.modelController.updateUI();
            }
            CartoonMenuCanvasUIController.instance.PlaySkinStoreMoveInAnimation();
            CartoonMenuCanvasUIController.instance.SkinStorePlayMoveOutAnimation();  
            Invoke("AnimationDoneToOnBack",0.8f);

        } 
		else if(CreateRoomCanvasUIController.instance != null) 
		{
            if(CreateRoomController.instance.modelController != null) 
			{
                CreateRoomController.instance.modelController.updateUI();
            }
            CreateRoomCanvasUIController.instance.PlayCreateRoomMoveInAnimation(); 
            CreateRoomCanvasUIController.instance.SkinStorePlayMoveOutAnimation();  
            Invoke("AnimationDoneToOnBack",0.8f);
        } 
		else 
		{ 
            AnimationDoneToOnBack();
        }
        AudioManager.instance.playGameAudioWithName ("13.MenuBack",true);
    }

    /// <summary>
    /// Called by name through Invoke; -3 puts the store canvas behind the scene UI instead of
    /// deactivating it.
    /// </summary>
    void AnimationDoneToOnBack(){
        GetComponent<Canvas>().sortingOrder=-3;
    }
 
	/// <summary>
	/// Reloads all data on every open and registers onBack with ActiveWindowManager. An inactive
	/// object is activated, while an already active one is brought forward by sorting order 3,
	/// undoing the -3 set on close.
	/// </summary>
	public void onOpen() 
	{
        isStoreOpen = true;
        loadStore();
        ActiveWindowManager.Instance.registerCloseAction(onBack);
        if(!this.gameObject.GetActive()) 
		{
            gameObject.SetActive(true);
        } 
		else 
		{
            GetComponent<Canvas>().sortingOrder = 3;
        }
        
        updateBottomImage(1, PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_TILE_KEY, string.Empty));
        updateBottomImage(0, PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY, string.Empty));
    }
    /// <summary>
    /// Step of the beginner guide chain. Each step sets hideAndAction to the next, whose Invoke
    /// delay then shows the following highlight: skin cell, tile tab button, tile cell, back
    /// button, then the menu's bot button. Only the second cell is highlighted, and only when more
    /// than two cells exist; otherwise the chain stops here.
    /// </summary>
    public void ShowBeginnerGuide() {
        if (tabNum == 0) {
            NewGuideIndexController[] pNewGuideItems = mLoopScrollRect.gameObject.GetComponentsInChildren<NewGuideIndexController>();
            if (pNewGuideItems.Length > 2) {
                NewGuideIndexController pNewGuideItem = pNewGuideItems[1];
                CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(5, pNewGuideItem.gameObject);
                CartoonMenuController.instance.mCanvasBeginnersGuide.hideAndAction =  ShowBeginnerGuide1;
            }
        } else if (tabNum == 1) {
            NewGuideIndexController[] paNewGuideItems = mLoopTileScrollRect.gameObject.GetComponentsInChildren<NewGuideIndexController>();
            if (paNewGuideItems.Length > 2) {
                NewGuideIndexController paNewGuideItem = paNewGuideItems[1];
                CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(5, paNewGuideItem.gameObject);
                CartoonMenuController.instance.mCanvasBeginnersGuide.hideAndAction = ShowBeginnerGuide3;
            }
        }
    }
    /// <summary>
    /// Invoke uses method names as strings, so renaming the target methods silently breaks the
    /// chain.
    /// </summary>
    public void ShowBeginnerGuide1() { 
        Invoke("ShowTabBeginnerGuide", 0.25f);

    }
    /// <summary>
    /// Re-enters ShowBeginnerGuide, which now takes the tile branch if the user tapped the tile
    /// tab, since tabNum has changed.
    /// </summary>
    public void ShowBeginnerGuide2() {
        Invoke("ShowBeginnerGuide", 0.65f);
    }
    public void ShowBeginnerGuide3() {
        Invoke("ShowBackBeginnerGuide", 0.25f);
    }

    public void ShowBeginnerGuide4() {
        Invoke("ShowMenuBeginnerGudie", 2f);
    }
    public void ShowTabBeginnerGuide() {
        CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(6, tabBtns[1].gameObject,false);
        CartoonMenuController.instance.mCanvasBeginnersGuide.hideAndAction = ShowBeginnerGuide2;
    }

    public void ShowBackBeginnerGuide() {
        CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(7, backBtn);
        CartoonMenuController.instance.mCanvasBeginnersGuide.hideAndAction = ShowBeginnerGuide4;
    }

    public void ShowMenuBeginnerGudie() {
        CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(0, CartoonMenuController.instance.vsBotBtn.gameObject,false);
    }

    /// <summary>
    /// The tab switch, or scroll to the gem items, is delayed 1 s by onOpenDelaySwitch, so it runs
    /// after the open animation started by onOpen.
    /// </summary>
    public void onOpen(int tabIndex, bool toGms) {
        onOpen();
        StartCoroutine(onOpenDelaySwitch(tabIndex, toGms));
    }

    /// <summary>
    /// The ad cooldown dialog on the first crown cell is shown right away, before the delayed
    /// switch to tab 3 has happened.
    /// </summary>
    public void openCrownTabWithAdCDBtnDialog() {
        onOpen(3, false);
        
        ScrollCrownItemIndexCallback[] pscrollCrownItemIndexCallbacks = mLoopCrownScrollRect.GetComponentsInChildren<ScrollCrownItemIndexCallback>();
        if (pscrollCrownItemIndexCallbacks != null && pscrollCrownItemIndexCallbacks.Length > 0) {
            pscrollCrownItemIndexCallbacks[0].mADCDDialog.show(ADCDDialog.HIDE_MODEL.AUTO);
        }
    }
    private IEnumerator onOpenDelaySwitch(int tabIndex, bool toGms) 
	{
        yield return new WaitForSeconds(1f);
        if(toGms) {
            onScrollToGms();
        } else {
            onSwitchTab(tabIndex);
            
        }
    }

    /// <summary>
    /// Only the skin list is refreshed on cancel, which redraws cells whose animation onPurchase
    /// changed.
    /// </summary>
    private void purchaseCancel() {
        mLoopScrollRect.RefreshCells();
    }
    private void purchaseTileCancel() {
    }
    private void purchaseSyrupCancel() {
    }
    private void purchaseCoinsCancel() {
    }
    private void purchaseGamePropCancel() {
    }

    /// <summary>
    /// Buying a suit equips its first child skin, not the suit id, while the success popup still
    /// shows the suit that was bought.
    /// </summary>
    void purchaseResult(string skinId) {
        loadCoins ();
        PopupsManager.Instance.OpenBuySuccessPopup(skinId, "UISprites/skins/skin" + skinId);
        SkinEntry entry = SkinDao.Instance.IdToSkinEntreisDic[skinId];
        if(entry.Suit && entry.ChildSkins.Length > 0) {
            skinId = entry.ChildSkins[0];
        }
        onSwitchSkin(skinId);
    }
    void purchaseTileResult(string skinId) {
        loadCoins();
        onSwitchTile(skinId);
        // The popup uses a base tile sprite plus the bought tile's "_c" sprite.
        PopupsManager.Instance.OpenBuySuccessPopup(skinId, "UISprites/tiles/tile1", "UISprites/tiles/tile" + skinId + "_c", " ");
    }
    void purchaseSyrupResult(string itemId) {
        loadCoins();
        loadItems();
        CanvasUseItemController.instance.UpdateAllUI();
        // A quantity label is passed only for multi-item purchases; a single item passes null.
        PopupsManager.Instance.OpenBuySuccessPopup(itemId, "UISprites/item/" + itemId, mPurchaseItemNum > 1 ? mPurchaseItemNum.ToString() : null);
    }

    /// <summary>
    /// Same count-up as the gem path, but against the coin label. A false result shows the network
    /// error alert.
    /// </summary>
    private void onPurchaseCoinsResult(bool res) {
        if(res) {
            int origin;
            int.TryParse(mCoinText.text.ToString(), out origin);
            int current = UserDao.Instance.MoneyInt;
            if(current > origin) {
                AudioManager.instance.PlayCoin();
                jumpNumber(mCoinText, origin, current);
                iTweenShake(mCoinText.gameObject, 0f, 10, 0);
            }
            loadOtherCoins();
        } else {
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"),null);
        }
    }

    private void onPurchaseGamePropResult(string itemId) {
        loadCoins();
        loadItems();
        PopupsManager.Instance.OpenBuySuccessPopup(itemId, "UISprites/item/" + itemId, mPurchaseItemNum > 1 ? mPurchaseItemNum.ToString() : null);
    }


    /// <summary>
    /// Passed to purchase popups as a callback, so mPurchaseItemNum holds the last quantity chosen
    /// there.
    /// </summary>
    public void currentPurchasedItemNum(int num) {
        mPurchaseItemNum = num;
    }

    /// <summary>
    /// Does nothing in the "Arvin" scene, where the crown tab is hidden. Loads the store if the
    /// crown list is still empty, switches to tab 3, and scrolls to the first entry of ItemType
    /// "iap-consume" (gems) or "gems-consume-coin" (coins). If none is found, it stays at index 0.
    /// </summary>
    public void onScrollToGms(bool toGemsItem = true) {
        if(SceneManager.GetActiveScene().name == "Arvin") {
            return;
        }
        if(mCrownEntries != null && mCrownEntries.Count == 0) {
            loadStore();
        }
        onSwitchTab(3);
        int index = 0;
        for(int i = 0; i < mCrownEntries.Count; i++) {
            if(mCrownEntries[i].ItemType.Equals(toGemsItem ? "iap-consume" : "gems-consume-coin")) {
                index = i;
                break;
            }
        }
        mLoopCrownScrollRect.RefillCells(index);
    }

    /// <summary>
    /// Copies the arguments into single-letter keys on top of the shared report base; location is
    /// written under "S".
    /// </summary>
    public void reportBuyRes(int t, string id, int totalPrice, int rare, int r,int location = 0) {
        Dictionary<string, object> _param = EventRepotController.getUnRelateGameReportDicBase();
        _param["T"] = t;
        _param["I"] = id;
        _param["S"] = location;
        _param["P"] = totalPrice;
        _param["L"] = rare;
        _param["R"] = r;
        DortevoReport.Send(EventTag.BUY_RESPONSE, _param);
    }

    /// <summary>
    /// Returns null when nothing has been recorded. Otherwise returns the display names of recorded
    /// ids, comma-joined, looking up skins before tiles and skipping unknown ids. The builder can
    /// therefore be empty but non-null.
    /// </summary>
    public StringBuilder getExpiredItemId() {
        StringBuilder expiredSB = null;
        string expiredIdString = PlayerPrefs.GetString(EXPIRED_ITEM_ID, string.Empty);
        if (!string.IsNullOrEmpty(expiredIdString)) {
            expiredSB = new StringBuilder();
            string[] expiredId = expiredIdString.Split(',');
            for (int i = 0; i < expiredId.Length; i++) {
                BaseEntry baseEntry = null;
                if (SkinDao.Instance.IdToSkinEntreisDic.ContainsKey(expiredId[i])) {
                    baseEntry = SkinDao.Instance.IdToSkinEntreisDic[expiredId[i]];
                } else if (SkinDao.Instance.IdToTileEntreisDic.ContainsKey(expiredId[i])) {
                    baseEntry = SkinDao.Instance.IdToTileEntreisDic[expiredId[i]];
                }
                if (baseEntry != null) {
                    expiredSB.Append(expiredSB.Length == 0 ? baseEntry.Name : "," + baseEntry.Name);
                }
            }
        }
        return expiredSB;
    }
    /// <summary>
    /// An empty pref still splits into one empty string, so callers get a one-element array rather
    /// than an empty one.
    /// </summary>
    public string[] getLastTimeLimitItemId() {
        string timeLimitIdString = PlayerPrefs.GetString(TIME_LIMIT_ITEM_ID, string.Empty);
        return timeLimitIdString.Split(',');
    }

    /// <summary>
    /// Appends id to the chosen list unless it is already there: "a,b" plus "c" becomes "a,b,c",
    /// and adding "b" leaves it unchanged. Recording an id as expired also removes it from the
    /// time-limit list, so an id is not kept in both.
    /// </summary>
    public void addExpiredOrTimeLimitItemId(string id, bool isAddTimeLimitId = false) {
        string prefKey = isAddTimeLimitId ? TIME_LIMIT_ITEM_ID : EXPIRED_ITEM_ID;
        string tempIdString = PlayerPrefs.GetString(prefKey, string.Empty);
        string[] tempId = tempIdString.Split(',');
        bool isHave = false;
        for (int i = 0; i < tempId.Length; i++) {
            if (id.Equals(tempId[i])) {
                isHave = true;
                break;
            }
        }
        if (!isHave) {
            PlayerPrefs.SetString(prefKey, tempIdString + (string.IsNullOrEmpty(tempIdString) ? id : ("," + id)));
        }

        if (!isAddTimeLimitId) {
            removeTimeLimitItemId(id);
        }
    }
	//去掉TIME_LIMIT_ITEM_ID中的ID
    public void removeTimeLimitItemId(string id) {
        // Rebuilds the list without every occurrence of id, skipping the comma before the first
        // kept element. "a,b,c" minus "b" gives "a,c", and an empty pref stays empty.
        string timeLimitIdString = PlayerPrefs.GetString(TIME_LIMIT_ITEM_ID, string.Empty);
        string[] timeLimitId = timeLimitIdString.Split(',');
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < timeLimitId.Length; i++) {
            if (!id.Equals(timeLimitId[i])) {
                sb.Append((sb.Length > 0 ? "," : string.Empty) + timeLimitId[i]);
            }
        }
        PlayerPrefs.SetString(TIME_LIMIT_ITEM_ID, sb.ToString());
    }
}

}
