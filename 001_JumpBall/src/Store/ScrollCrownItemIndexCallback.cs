/*
 * Fills one store cell from the crown store entry list at a given index and wires its buttons to
 * the store controller. ScrollCellIndex reads StoreSkinController.Instance.mCrownEntries. It picks
 * the background from rarity and selection, and picks the visible purchase button from the entry
 * Type. For crown items it also shows the player's collected crowns and a cooldown countdown. IAP
 * prices come from IAPButtonStoreManager: right away if the store is initialized, otherwise later
 * through IAPInitialComplete when its event fires. ScrollCellIndex writes entryType and
 * IAPProductID, and IAPInitialComplete and the IAP click handler read them back. A repeating
 * setCoolTimeText call and a fading coroutine belong to the cell, and each rebinding stops or
 * restarts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Honeti;
using UnityEngine.Purchasing;
using Ads;

namespace Store
{
    public class ScrollCrownItemIndexCallback : MonoBehaviour
    {
        /// <summary>
        /// Large item picture; the crown branch and the non-crown branch give it different local y
        /// positions and scales.
        /// </summary>
        public Image mSkinImage;
        public Image mSkinBg;
        public Image mSkinBgChoosed;
        public Image mCrownContainer;
        public Image mRareBg;
        public Image mSRareBgChoosed;
        public Image mLevel0Bg;
        public Image mLevel0BgChoosed;
        public Image mAvaliablePurchaseCrownLight;
        /// <summary>
        /// One slot per possible crown; slot i is shown only while the player holds at least i+1
        /// crowns.
        /// </summary>
        public Image[] crowns;

        public Text mSkinName;
        public Text mPrice;
        public Text mAdPrice;
        public Text mIAPPrice;
        public Text mGemPrice;
        public Text mTextOnlyShow;
        public Text mTextTime;
        public Text mGemsText;
        public Text mExpireText;
        public Text mSaleText;
        public Text mAdCDPrice;
        public Text mAdCDTimeText;

        public Button mSkinPurchase;
        public Button mSkinSwitch;
        public Button mBtnAd;
        public Button mIAPButton;
        public Button mGemButton;
        public Button mButtonOnlyShow;
        public Button mButtonTime;
        public Button mButtonInfo;
        public Button mButtonOpen;
        public Button mBtnCDAd;

        public GameObject SaleArea;
        public GameObject AdsCdArea;

        public ADCDDialog mADCDDialog;

        /// <summary>
        /// Loop condition of fadeAvaliablePurchaseLight; each rebinding clears it before it may
        /// start a new fade.
        /// </summary>
        private bool needFadeAvaliablePurchaseLight = false;
        /// <summary>
        /// Type of the bound entry, or -1 when no entry is bound; IAPInitialComplete reads it to
        /// decide IAP button visibility later.
        /// </summary>
        private int entryType = -1;
        private string mSkinId;
        /// <summary>
        /// Store product id, read from the entry's "product_id" property for types 30 to 32; it
        /// stays empty for every other type.
        /// </summary>
        private string IAPProductID;

        /// <summary>
        /// Looks up the product and writes its localized price string into mIAPPrice; it hides the
        /// IAP button when the store is not yet initialized or has no such product.
        /// </summary>
        private void SetIAPProductId(string ProductId) {
            Debug.LogFormat("IAP_LOG SetIAPProductId {0}",ProductId);
            if(IAPButtonStoreManager.Instance.isInitialComplete){
                Debug.Log("IAP_LOG IAPButtonStoreManager.Instance.isInitialComplete");
                Product tmpProduct = IAPButtonStoreManager.Instance.GetProduct(ProductId);
                if(tmpProduct != null){
                    Debug.LogFormat("IAP_LOG {0},{1},{2},{3}",tmpProduct.metadata.ToString(),tmpProduct.metadata.localizedTitle,tmpProduct.metadata.localizedPrice,tmpProduct.metadata.localizedPriceString);
                    mIAPPrice.text = tmpProduct.metadata.localizedPriceString;  
                }else{
                    Debug.Log("IAP_LOG product is null");
                    mIAPButton.gameObject.SetActive(false);            
                }
            }else{
                mIAPButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets entryType and IAPProductID first, so an early return for a missing controller or
        /// an out-of-range index leaves no stale product id behind; in those cases the visuals are
        /// left untouched.
        /// </summary>
        private void ScrollCellIndex ( int idx) {
            entryType = -1;
            IAPProductID = string.Empty;
            if (StoreSkinController.Instance == null) {
                return;
            }
            List<ItemEntry> entries = StoreSkinController.Instance.mCrownEntries;

            if (idx >= entries.Count) {
                return;
            }
            // Subscribes so that a store which finishes initializing after this cell is drawn can
            // still fill in the price and the button state.
            IAPButtonStoreManager.Instance.onInitialCompleteEvent += IAPInitialComplete;
            mSkinName.text = entries[idx].Name;
            // A price of 0 shows the localized free label instead of the number.
            mPrice.text = entries[idx].Price == 0 ? I18N.instance.getValue("^SKIN_FREE") : entries[idx].Price.ToString();
            entryType = entries[idx].Type;

            // Only types 30, 31 and 32 are bought through the store, so only they read a product
            // id and fetch a price.
            switch (entries[idx].Type) {
            case 30:
            case 31: 
            case 32:
            IAPProductID = entries[idx].Properties["product_id"].ValueAsString();
            
            SetIAPProductId(IAPProductID);
                break;
            }
            mAdPrice.text = entries[idx].ViewAdRemain.ToString();
            mGemPrice.text = entries[idx].GemsPrice.ToString();

            // Rarities 0, 1 and 2 each have a normal and a chosen background, and Cur selects the
            // chosen one; exactly one of the six shows for these rarities, and none shows for any
            // other Rare value.
            mLevel0Bg.gameObject.SetActive(entries[idx].Rare == 0 && !entries[idx].Cur);
            mLevel0BgChoosed.gameObject.SetActive(entries[idx].Rare == 0 && entries[idx].Cur);
            mSkinBg.gameObject.SetActive(entries[idx].Rare == 1 && !entries[idx].Cur);
            mSkinBgChoosed.gameObject.SetActive(entries[idx].Rare == 1 && entries[idx].Cur);
            mRareBg.gameObject.SetActive(entries[idx].Rare == 2 && !entries[idx].Cur);
            mSRareBgChoosed.gameObject.SetActive(entries[idx].Rare == 2 && entries[idx].Cur);

            // Button choice by Type: 0 and 1 get the purchase button and 2 gets the ad button,
            // each only until purchased; 30 always gets IAP, 31 gets it until ads are removed and
            // 32 until subscribed; 20 gets gems. For example, Type 31 with RemovedADS true hides
            // IAP and shows the show-only button with SubDesc.
            mSkinPurchase.gameObject.SetActive(!entries[idx].Purchased && (entries[idx].Type == 0 || entries[idx].Type == 1));
            mBtnAd.gameObject.SetActive(!entries[idx].Purchased && entries[idx].Type == 2);
            mIAPButton.gameObject.SetActive((entries[idx].Type == 30 ||
            (entries[idx].Type == 31 && !UserDao.Instance.RemovedADS)||
            (entries[idx].Type == 32 && !UserDao.Instance.Subscribed)) && IAPButtonStoreManager.Instance.isInitialComplete);
            mGemButton.gameObject.SetActive(entries[idx].Type == 20);
            mButtonOnlyShow.gameObject.SetActive(entries[idx].Type == 40 ||
            (entries[idx].Type == 31 && UserDao.Instance.RemovedADS) ||
            (entries[idx].Type == 32 && UserDao.Instance.Subscribed));
            mTextOnlyShow.text = entries[idx].SubDesc;

            // crown
            mCrownContainer.gameObject.SetActive(entries[idx].ItemType.Equals("crown"));
            mButtonInfo.gameObject.SetActive(entries[idx].ItemType.Equals("crown"));

            // Stops the fade coroutine left from an earlier binding of this cell; the flag is
            // cleared as well, so no old loop keeps running.
            StopAllCoroutines();
            needFadeAvaliablePurchaseLight = false;
            if (entries[idx].ItemType.Equals("treasure")) {
                // && binds tighter than ||, so the light shows when a Type 20 entry is affordable
                // in gems or a Type 1 entry is affordable in coins. Example: Type 20, GemsPrice
                // 50, Gems 60 makes the light visible and pulsing.
                if (entries[idx].Type == 20 && UserDao.Instance.Gems >= entries[idx].GemsPrice || entries[idx].Type == 1 && UserDao.Instance.MoneyInt >= entries[idx].Price) {
                    mAvaliablePurchaseCrownLight.gameObject.SetActive (true);
                    needFadeAvaliablePurchaseLight = true;
                    StartCoroutine (fadeAvaliablePurchaseLight ());
                } else {
                    mAvaliablePurchaseCrownLight.gameObject.SetActive (false);
                }
            } else {
                mAvaliablePurchaseCrownLight.gameObject.SetActive (false);
            }
            SaleArea.SetActive(false);
            mSaleText.text = string.Empty;

            // Quantity label for consumables: iap-consume shows the gem count in blue,
            // gems-consume-coin shows the coin amount in yellow, and coins-consume-prop shows "x"
            // plus the count in yellow. The two yellow cases use a translucent black outline. If
            // the expected property is missing, the label is empty and white.
            bool bGems = entries[idx].ItemType.Equals("iap-consume") || entries[idx].ItemType.Equals("gems-consume-coin") || entries[idx].ItemType.Equals("coins-consume-prop");
            mGemsText.gameObject.SetActive(bGems);
            if (bGems) {
                string gems = string.Empty;
                Color color = Color.white, effectColor = Color.white;
                if (entries[idx].ItemType.Equals("iap-consume") && entries[idx].Properties.ContainsKey("gems")) {
                    gems = "" + entries[idx].Properties["gems"];
                    ColorUtility.TryParseHtmlString("#0077F0FF", out color);
                } else if (entries[idx].ItemType.Equals("gems-consume-coin") && entries[idx].Properties.ContainsKey("money")) {
                    gems = "" + entries[idx].Properties["money"];
                    ColorUtility.TryParseHtmlString("#fae34aFF", out color);
                    effectColor = new Color(Color.black.r, Color.black.g, Color.black.b, 0.28f);
                } else if (entries[idx].ItemType.Equals("coins-consume-prop") && entries[idx].Properties.ContainsKey("num")) {
                    gems = "x" + entries[idx].Properties["num"];
                    ColorUtility.TryParseHtmlString("#fae34aFF", out color);
                    effectColor = new Color(Color.black.r, Color.black.g, Color.black.b, 0.28f);
                }
                mGemsText.color = color;
                // The label's Outline component must exist, or this line fails.
                mGemsText.gameObject.GetComponent<Outline>().effectColor = effectColor;
                mGemsText.text = gems;
            }

            //crown
            if (entries[idx].ItemType.Equals("crown")) {
                var crownEntries = CrownAndTreasureManager.Instance.mCrowns;
                for(int i=0;i<crowns.Length;++i){
                    if(i<crownEntries.Count){
                        crowns[i].gameObject.SetActive(true);
                        crowns[i].sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_" + crownEntries[i].mType.ToString().ToLower() + "Crown");   
                    }else{
                        crowns[i].gameObject.SetActive(false);
                    }
                }            
                // A full set means exactly three crowns; the open button needs a full set and an
                // elapsed cooldown.
                bool hasFullsetOfCrown = crownEntries != null && crownEntries.Count == 3;
                bool finishCoolDown = DateTime.Now >= CrownAndTreasureManager.Instance.CoolDown;
                mButtonOpen.gameObject.SetActive(hasFullsetOfCrown && finishCoolDown);

                // While cooling down, the cell shows either the ad button with its area or the
                // plain timer button, never both; once the cooldown ends it shows neither.
                var haveFreeAdsTimes = !finishCoolDown && ADSABController.getInstance().shouldShowGameTreasureStoreAd();
                mBtnCDAd.gameObject.SetActive(!finishCoolDown && haveFreeAdsTimes);
                mButtonTime.gameObject.SetActive(!finishCoolDown && !haveFreeAdsTimes);
                AdsCdArea.SetActive( !finishCoolDown && haveFreeAdsTimes);

                TreasureType tType = CrownAndTreasureManager.Instance.GetTreasureType(crownEntries);
                string specialSprite = string.Empty;
                // A full set with a non-zero treasure type shows that treasure's sprite; any other
                // case shows the item sprite named by the entry Id.
                if (hasFullsetOfCrown && tType != 0) {
                    specialSprite = "UISprites/crown/Crown_" + tType.ToString().ToLower();
                } else {
                    specialSprite = "UISprites/item/" + entries[idx].Id;
                }
                mSkinImage.transform.localPosition = new Vector3(mSkinImage.transform.localPosition.x, -7f, mSkinImage.transform.localPosition.z);
                mSkinImage.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
                mSkinImage.sprite = AssetLoader.Instance.GetSprite(specialSprite);
            
                // While cooling down, the countdown runs at once and then every second; once
                // finished, every pending invoke on this cell is cancelled.
                if (!finishCoolDown) {
                    InvokeRepeating("setCoolTimeText", 0, 1f);
                } else {
                    CancelInvoke();
                }
            } else {
                // A non-crown entry clears crown timers and cooldown controls, so a reused cell
                // keeps no crown state.
                CancelInvoke();
                AdsCdArea.SetActive(false);
                mButtonTime.gameObject.SetActive(false);
                mButtonOpen.gameObject.SetActive(false);
                mBtnCDAd.gameObject.SetActive(false);
                mSkinImage.transform.localPosition = new Vector3(mSkinImage.transform.localPosition.x, -10f, mSkinImage.transform.localPosition.z);
                mSkinImage.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/item/" + entries[idx].Id);
            }

            // The cell's object is renamed to its index.
            gameObject.name = idx.ToString();
            mBtnAd.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mSkinPurchase.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mIAPButton.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mGemButton.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);

            // Runs after the price texts are set, so centring works on the new content.
            alignButton();

            // Each handler is removed before a new one is added, so a reused cell never keeps
            // handlers bound to an earlier index; the lambdas capture idx and the entries list.
            mSkinPurchase.onClick.RemoveAllListeners();
            mSkinPurchase.onClick.AddListener(() => {
                if (entries[idx].ItemType.Equals("treasure")) {
                    StoreSkinController.Instance.onGemPurchaseCrown(idx);
                } else if (entries[idx].ItemType.Equals("coins-consume-prop")) {
                    StoreSkinController.Instance.onPurchaseGameProp(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
            });
            mBtnAd.onClick.RemoveAllListeners();
            mBtnAd.onClick.AddListener(() => {
                StoreSkinController.Instance.onAdPurchaseCrown(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mIAPButton.onClick.RemoveAllListeners();
            // The controller is told first, and the purchase is started only when the store is
            // initialized. It uses IAPProductID as it is at click time.
            mIAPButton.onClick.AddListener(() => {
                StoreSkinController.Instance.onIAPPurchase(idx);
                AudioManager.instance.PlayClickButtonAudio();
                if(IAPButtonStoreManager.Instance.isInitialComplete){
                    IAPButtonStoreManager.Instance.PurchaseProduct(IAPProductID);
                }
            });
            mGemButton.onClick.RemoveAllListeners();
            mGemButton.onClick.AddListener(() => {
                if (entries[idx].ItemType.Equals("gems-consume-coin")) {
                    StoreSkinController.Instance.onPurchaseCoins(idx);
                } else if (entries[idx].ItemType.Equals("treasure")) {
                    StoreSkinController.Instance.onGemPurchaseCrown(idx);
                } else if (entries[idx].ItemType.Equals("coins-consume-prop")) {
                    StoreSkinController.Instance.onPurchaseGameProp(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
            });
            mButtonOnlyShow.onClick.RemoveAllListeners();
            mButtonOnlyShow.onClick.AddListener(() => {
                AudioManager.instance.PlayClickButtonAudio();
            });
            mButtonTime.onClick.RemoveAllListeners();
            mButtonTime.onClick.AddListener(() => {
                AudioManager.instance.PlayClickButtonAudio();
            });
            mButtonInfo.onClick.RemoveAllListeners();
            mButtonInfo.onClick.AddListener(() => {
                PopupsManager.Instance.OpenBoardPopup(I18N.instance.getValue("^POP_CROWN_RULES_TITLE"), string.Empty, I18N.instance.getValue("^POP_CROWN_RULES_CONTENT"));
                AudioManager.instance.PlayClickButtonAudio();
            });
            mButtonOpen.onClick.RemoveAllListeners();
            mButtonOpen.onClick.AddListener(() => {
                StoreSkinController.Instance.onOpenCrown(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mBtnCDAd.onClick.RemoveAllListeners();
            mBtnCDAd.onClick.AddListener(() => {
                 StoreSkinController.Instance.gameTreasureStoreAd();
                AudioManager.instance.PlayClickButtonAudio();
            });
            mSkinSwitch.onClick.RemoveAllListeners();
            // For crowns it opens the treasure when the player holds three Gold crowns and the
            // cooldown is over. Otherwise it shows the ad dialog if the cooldown ad button is
            // visible, or else the rules popup. An empty list passes the all-gold check but fails
            // the count of three.
            mSkinSwitch.onClick.AddListener(() => {
                if (entries[idx].ItemType.Equals("crown")) {
                    var crownList = CrownAndTreasureManager.Instance.mCrowns;
                    bool all_gold = true;
                    for(int i=0;i<crownList.Count;++i){
                        all_gold&=(crownList[i].mType == CrownType.Gold);
                    }
                    bool bFinishCoolDown = DateTime.Now >= CrownAndTreasureManager.Instance.CoolDown;
                    if (crownList.Count == 3 && all_gold && bFinishCoolDown) {
                        StoreSkinController.Instance.onOpenCrown(idx);
                    } else if (mBtnCDAd.gameObject.GetActive()) {
                         mADCDDialog.show(ADCDDialog.HIDE_MODEL.AUTO);
                    } else {
                        PopupsManager.Instance.OpenBoardPopup(I18N.instance.getValue("^POP_CROWN_RULES_TITLE"), string.Empty, I18N.instance.getValue("^POP_CROWN_RULES_CONTENT"));
                    }
                } else if (entries[idx].ItemType.Equals("treasure")) {
                    StoreSkinController.Instance.onGemPurchaseCrown(idx);
                } else if (entries[idx].ItemType.Equals("gems-consume-coin")) {
                    StoreSkinController.Instance.onPurchaseCoins(idx);
                } else if (entries[idx].ItemType.Equals("coins-consume-prop")) {
                    StoreSkinController.Instance.onPurchaseGameProp(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
            });
        }

        /// <summary>
        /// Formats the remaining cooldown as hours, minutes and seconds; the Hours component drops
        /// whole days, so 1 day 2 h shows "02:00:00". Example: 1 h 2 min 3 s gives "01:02:03",
        /// written into whichever countdown is visible.
        /// </summary>
        private void setCoolTimeText () {
            TimeSpan dis = CrownAndTreasureManager.Instance.CoolDown - DateTime.Now;
            string disTime = string.Format("{0:D2}:{1:D2}:{2:D2}",
                dis.Hours, dis.Minutes, dis.Seconds);
            if (AdsCdArea.GetActive()) {
                mAdCDTimeText.text = disTime;
            } else if (mButtonTime.gameObject.GetActive()) {
                mTextTime.text = disTime;
            }
            if (mBtnCDAd.gameObject.GetActive()) {
                // Ads needed equals remaining seconds divided by the seconds one ad removes,
                // rounded up: 1000 s left at 300 per ad gives ceil(3.33) = 4.
                mAdCDPrice.text = Mathf.CeilToInt((float)dis.TotalSeconds / SkinDao.Instance.ViewAdMinusLotteryCooldownSeconds).ToString();
            }
            // At zero it stops the timer and reloads the store, so this cell is rebound with the
            // cooldown finished; an open treasure view also refreshes its crowns.
            if (dis.TotalSeconds <= 0) {
                CancelInvoke("setCoolTimeText");
                StoreSkinController.Instance.loadStore();
                if (OpenTreasureController.Instance != null) {
                    OpenTreasureController.Instance.UpdateCrownUI();
                }
            }
        }

        /// <summary>
        /// Pulses the light between alpha 1 and 0.3 every 1.5 s by swapping the two endpoints after
        /// each cross-fade; the flag is checked once per cycle.
        /// </summary>
        private IEnumerator fadeAvaliablePurchaseLight () {
            float animTime = 1.5f;
            float startAlpha = 1f;
            float toAlpha = 0.3f;
            while (needFadeAvaliablePurchaseLight) {
                mAvaliablePurchaseCrownLight.canvasRenderer.SetAlpha (startAlpha);
                mAvaliablePurchaseCrownLight.CrossFadeAlpha (toAlpha, animTime, false);
                float tmpAlpha = startAlpha;
                startAlpha = toAlpha;
                toAlpha = tmpAlpha;

                yield return new WaitForSeconds (animTime);
            }
        }

        /// <summary>
        /// Applies the same visibility rule as ScrollCellIndex, using the stored entryType; with
        /// entryType -1 or a non-IAP type the button stays hidden.
        /// </summary>
        private void IAPInitialComplete(){
            if(IAPButtonStoreManager.Instance.isInitialComplete){
                Product tmpProduct = IAPButtonStoreManager.Instance.GetProduct (IAPProductID);
                if(tmpProduct != null){
                    mIAPPrice.text = tmpProduct.metadata.localizedPriceString;
                }
                mIAPButton.gameObject.SetActive((entryType == 30 ||
            (entryType == 31 && !UserDao.Instance.RemovedADS)||
            (entryType == 32 && !UserDao.Instance.Subscribed)) && IAPButtonStoreManager.Instance.isInitialComplete);
            }
        }

        /// <summary>
        /// Centres the contents of the purchase and gem buttons; a button without a
        /// LayoutAlignCenterMaker is skipped.
        /// </summary>
        public void alignButton () {
            LayoutAlignCenterMaker alignPurchase = mSkinPurchase.GetComponent<LayoutAlignCenterMaker> ();
            LayoutAlignCenterMaker alignGem = mGemButton.GetComponent<LayoutAlignCenterMaker> ();
            if (alignPurchase != null) {
                alignPurchase.alignCenter ();
            }
            if (alignGem != null) {
                alignGem.alignCenter ();
            }
        }
    }
}
