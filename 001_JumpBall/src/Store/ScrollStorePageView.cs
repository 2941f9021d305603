/*
 * Three reusable store list cells, one each for skins, syrup items and tiles, fill themselves in
 * ScrollCellIndex from the row at the given index of StoreSkinController's matching entry list.
 * Each cell switches its backgrounds by rarity and current selection, shows the purchase, gem, ad
 * or display-only button by the entry's Type, and rebinds its click listeners so they call back
 * into the controller with that same index. Skin and tile cells rented for a limited time poll a
 * countdown every second and ask the controller to reload once it expires. The current skin or
 * tile swaps random preview sprites every two seconds, and the current skin also spins its
 * container through iTween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Honeti;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LitJson;


namespace Store
{
    /// <summary>
    /// Cell for one skin row; keeps the bound SkinEntry so the animation, preview swapping and
    /// getCurEntry can read it after binding.
    /// </summary>
    public class ScrollSkinItemIndexCallback : BaseScrollIndexCallback
    {
        public Image mSkinImage;
        public Image mSkinBg;
        public Image mSkinBgChoosed;
        public Image mSkinSkillImage;
        public Image mRareBg;
        public Image mSRareBgChoosed;
        public Image mLevel0Bg;
        public Image mLevel0BgChoosed;
        public Image mMyOwnedImage;
        public Image mTimeOwnedImage;
        public Image mShadowImage;
        public Image mCoverImage;
        public Text mSkinName;
        public Text mPrice;
        public Text mAdPrice;
        public Text mTextOnlyShow;
        public Text mExpireText;
        public Text mGemPrice;
        public Text mSuitText;
        public Button mSkinPurchase;
        public Button mSkinSwitch;
        public Button mBtnAd;
        public Button mBtnOnlyShow;
        public Button mGemButton;
        public GameObject mSkinContriner;
		public GameObject mSuitFlag;
        /// <summary>
        /// Shared by every skin cell: skins with these ids never show the shadow and cover images.
        /// </summary>
        public static List<string> sNoShadowItem = new List<string>{"101", "102"};
        private string mSkinId;
        private SkinEntry mSkinEntry;
        private int mIndex;

        /// <summary>
        /// Rebinds the cell to row idx and resets every visible element, because a cell may still
        /// show a previous row. If the controller is missing or idx is past the end of
        /// mSkinEntries, it returns and the cell keeps its old content. A negative idx is not
        /// checked here.
        /// </summary>
        private void ScrollCellIndex(int idx)
        {
            if (StoreSkinController.Instance == null)
            {
                return;
            }

            List<SkinEntry> entries = StoreSkinController.Instance.mSkinEntries;
            if (idx >= entries.Count)
                return;
            mSkinEntry = entries[idx];
            mSkinId = entries[idx].Id;
            mIndex = idx;
            // Clears any rotation left over from a spin started while the cell showed a row that
            // was then current.
            mSkinContriner.transform.eulerAngles = Vector3.zero;
            mSkinName.text = entries[idx].Name;
            // A price of 0 shows the localized free text instead of the number.
            mPrice.text = entries[idx].Price == 0 ? I18N.instance.getValue("^SKIN_FREE") : entries[idx].Price.ToString();
            mGemPrice.text = entries[idx].GemsPrice.ToString();
            mAdPrice.text = entries[idx].ViewAdRemain.ToString();
            mSuitText.text = I18N.instance.getValue("^SUIT_TIL");
            // For Rare 0, 1 or 2, exactly one of the six backgrounds is active, picked by Cur; for
            // example, Rare 1 with Cur true shows only mSkinBgChoosed. Any other Rare value leaves
            // all six hidden.
            mLevel0Bg.gameObject.SetActive(entries[idx].Rare == 0 && !entries[idx].Cur);
            mLevel0BgChoosed.gameObject.SetActive(entries[idx].Rare == 0 && entries[idx].Cur);
            mSkinBg.gameObject.SetActive(entries[idx].Rare == 1 && !entries[idx].Cur);
            mSkinBgChoosed.gameObject.SetActive(entries[idx].Rare == 1 && entries[idx].Cur);
            mRareBg.gameObject.SetActive(entries[idx].Rare == 2 && !entries[idx].Cur);
            mSRareBgChoosed.gameObject.SetActive(entries[idx].Rare == 2 && entries[idx].Cur);

            // Type 0 or 1 gets the coin purchase button and Type 2 the ad button, both only while
            // not purchased. Type 20 shows the gem button even after purchase. Type 40 shows the
            // display-only button while not purchased.
            mSkinPurchase.gameObject.SetActive(!entries[idx].Purchased && (entries[idx].Type == 0 || entries[idx].Type == 1));
            mBtnAd.gameObject.SetActive(!entries[idx].Purchased && entries[idx].Type == 2);
            mGemButton.gameObject.SetActive(entries[idx].Type == 20);
            mBtnOnlyShow.gameObject.SetActive(entries[idx].Type == 40 && !entries[idx].Purchased);
            mMyOwnedImage.gameObject.SetActive(entries[idx].Purchased);
            mTextOnlyShow.text = entries[idx].SubDesc;
			mSuitFlag.SetActive (entries[idx].Suit);

            // Rented skins show the expiry label and start setCoolTimeText right away, then once
            // per second. Any other ownership cancels that polling, so a cell that showed a rented
            // row stops counting down.
            if (UserDao.Instance.GetOwnedItemType(mSkinId) == OwnedItemType.RentTimeLimit)
            {
                mExpireText.gameObject.SetActive(true);
                mTimeOwnedImage.gameObject.SetActive(true);
                InvokeRepeating("setCoolTimeText", 0f, 1.0F);
            }
            else
            {
                mExpireText.gameObject.SetActive(false);
                mTimeOwnedImage.gameObject.SetActive(false);
                CancelInvoke("setCoolTimeText");
            }
            // Names the GameObject after the row index it now shows.
            gameObject.name = idx.ToString();

            mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/skin" + entries[idx].Id);
            // Suit skins are drawn 10% larger.
            mSkinImage.transform.localScale = entries[idx].Suit ? new Vector3(1.1f, 1.1f, 1.1f) : Vector3.one;

            // The shadow and cover show only for a non-suit skin with no ColorRelation entries
            // that is not in sNoShadowItem. For example, a plain skin "105" shows them and "101"
            // does not. For skins with ColorRelation entries, onSwitchImage turns them on later.
            bool showArea = !entries[idx].Suit && entries[idx].ColorRelation.Count <= 0 && !sNoShadowItem.Contains(entries[idx].Id);
            mShadowImage.gameObject.SetActive(showArea);
            mCoverImage.gameObject.SetActive(showArea);
            // Skins flagged CustomMask use a mask named after their id; all others use the default
            // mask.
            mCoverImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/mask/" + (entries[idx].CustomMask ? entries[idx].Id : "default"));
            // Only the first skill gets an icon, and a first skill with id "0" is treated as no
            // skill.
            if (entries[idx].Skills.Count > 0)
            {
                if (entries[idx].Skills[0].Id.Equals("0"))
                {
                    mSkinSkillImage.gameObject.SetActive(false);
                }
                else
                {
                    mSkinSkillImage.gameObject.SetActive(true);
                    mSkinSkillImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + entries[idx].Skills[0].Id);
                }
            }
            else
            {
                mSkinSkillImage.gameObject.SetActive(false);
            }
            mBtnAd.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mSkinPurchase.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);

            // Runs after the price texts are set, so the centering accounts for the new text.
            alignButton();

            // Each button's listeners are cleared before one is added; otherwise a reused cell
            // would keep firing for earlier rows. The lambdas capture idx and this entries list.
            mSkinPurchase.onClick.RemoveAllListeners();
            mSkinPurchase.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchase(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mGemButton.onClick.RemoveAllListeners();
            mGemButton.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchase(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mBtnAd.onClick.RemoveAllListeners();
            mBtnAd.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onAdPurchase(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mSkinSwitch.onClick.RemoveAllListeners();
            // Owned or rented skins are selected; any other skin opens the purchase flow instead.
            // Either way the click is reported with category 0.
            mSkinSwitch.onClick.AddListener(() =>
             {
                if (entries[idx].Purchased || UserDao.Instance.GetOwnedItemType(mSkinId) == OwnedItemType.RentTimeLimit)
                {
                    StoreSkinController.Instance.onSwitchSkin(idx);
                }
                else
                {
                    StoreSkinController.Instance.onPurchase(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
                reportItemClick(0, mSkinId);
            });

            // Only the current skin spins and cycles images; every other row stops any running
            // animation.
            if (entries[idx].Cur)
            {
                startAnim();
            }
            else
            {
                stopAnim();
            }
        }

        /// <summary>
        /// Spins the skin container in a linear loop about its local z axis, then starts image
        /// cycling. Suit skins return first, so they neither spin nor cycle.
        /// </summary>
        public void startAnim()
        {
            if (mSkinEntry.Suit)
            {
                return;
            }

            Hashtable args = new Hashtable();
            args.Add("time", 1F);
            args.Add("loopType", "loop");
            args.Add("speed", 180d);
            args.Add("islocal", true);
            args.Add("z", 1d);
            args.Add("easetype", iTween.EaseType.linear);
            iTween.RotateBy(mSkinContriner, args);
            startSwitchImage();
        }

        /// <summary>
        /// Stops the iTween spin when the container exists, and always cancels image cycling.
        /// </summary>
        public void stopAnim()
        {
            if (mSkinContriner != null)
            {
                iTween.Stop(mSkinContriner);
            }
            stopSwitchImage();
        }

        /// <summary>
        /// Cancels any earlier schedule first so repeated calls do not stack. The first swap
        /// happens after 2 seconds, then every 2 seconds.
        /// </summary>
        private void startSwitchImage()
        {
            stopSwitchImage();
            InvokeRepeating("onSwitchImage", 2F, 2f);
        }

        private void stopSwitchImage()
        {
            CancelInvoke("onSwitchImage");
        }

        /// <summary>
        /// Called every second while the bound skin is rented. A null countdown text means the
        /// rental is over: polling stops, the controller reloads the skin list and is given this id
        /// with false. Otherwise the label shows the remaining time.
        /// </summary>
        private void setCoolTimeText()
        {
            string displayTimeText = DaysTimeFormatUtil.getItemCoolTimeText(mSkinId);

            if (displayTimeText == null)
            {
                CancelInvoke("setCoolTimeText");
                StoreSkinController.Instance.loadSkins();
                StoreSkinController.Instance.addExpiredOrTimeLimitItemId(mSkinId, false);
            }
            else
            {
                mExpireText.text = displayTimeText;
            }
        }

        /// <summary>
        /// A non-suit skin shows a random variant sprite "_c1" to "_c16", because the integer
        /// Random.Range excludes its upper bound. If the variant is missing, the current sprite
        /// stays.
        /// </summary>
        private void onSwitchImage()
        {

            if (!mSkinEntry.Suit)
            {
                string skin_name = "UISprites/skins/skin" + mSkinId + "/skin" + mSkinId + "_c" + UnityEngine.Random.Range(1, 17);
                UnityEngine.Object skinAsset = AssetLoader.Instance.GetSprite(skin_name);
                if (skinAsset != null)
                {
                    // Skins with color relations had their shadow and cover hidden at binding;
                    // they appear once the first variant loads.
                    if (mSkinEntry.ColorRelation.Count > 0)
                    {
                        mShadowImage.gameObject.SetActive(true);
                        mCoverImage.gameObject.SetActive(true);
                    }
                    mSkinImage.sprite = skinAsset as Sprite;
                }
            }
            else
            {
                // A suit shows a random child skin's sprite and mask instead. This branch does
                // nothing when ChildSkins is null or empty.
                if (mSkinEntry.ChildSkins == null || mSkinEntry.ChildSkins.Length <= 0) return;

                string key = mSkinEntry.ChildSkins[UnityEngine.Random.Range(0, mSkinEntry.ChildSkins.Length)];
                // Child ids are looked up in SkinDao's dictionary by indexer, so an id missing
                // there throws.
                SkinEntry child = SkinDao.Instance.IdToSkinEntreisDic[key];
                string spriteName = "UISprites/skins/skin" + child.Id;
                string coverName = "UISprites/skins/mask/" + (child.CustomMask ? child.Id : "default");
                UnityEngine.Object skinAsset = AssetLoader.Instance.GetSprite(spriteName);
                if (skinAsset != null)
                {
                    mSkinImage.sprite = skinAsset as Sprite;
                }
                UnityEngine.Object maskAsset = AssetLoader.Instance.GetSprite(coverName);
                if (maskAsset != null)
                {
                    mCoverImage.sprite = maskAsset as Sprite;
                }
            }
        }

        /// <summary>
        /// Returns the backgrounds in the order level 0, level 0 chosen, rare 1, rare 1 chosen,
        /// rare 2, rare 2 chosen, matching the Rare and Cur checks in ScrollCellIndex.
        /// </summary>
        public override Image[] getRareBackgrounds()
        {
            return new Image[] { mLevel0Bg, mLevel0BgChoosed, mSkinBg, mSkinBgChoosed, mRareBg, mSRareBgChoosed };
        }

        public override BaseEntry getCurEntry()
        {
            return mSkinEntry;
        }

        /// <summary>
        /// Recenters the contents of the purchase and gem buttons, each only if it has a
        /// LayoutAlignCenterMaker; adAlign belongs to the purchase button.
        /// </summary>
        public override void alignButton()
        {
            LayoutAlignCenterMaker adAlign = mSkinPurchase.GetComponent<LayoutAlignCenterMaker>();
            LayoutAlignCenterMaker gemsAlign = mGemButton.GetComponent<LayoutAlignCenterMaker>();
            if (adAlign != null)
            {
                adAlign.alignCenter();
            }
            if (gemsAlign != null)
            {
                gemsAlign.alignCenter();
            }
        }


    }

    /// <summary>
    /// Cell for one countable item row from mSyrunEntries. It has no rental countdown and no
    /// animation, and it does not override getCurEntry.
    /// </summary>
    public class ScrollSyrupItemIndexCallback : BaseScrollIndexCallback
    {
        public Image mSkinImage;
        public Image mSkinBg;
        public Image mSkinBgChoosed;
        public Image mRareBg;
        public Image mRareBgChoosed;
        public Image mLevel0Bg;
        public Image mLevel0BgChoosed;
        public Image mSkillImage;
        public Text mSkinName;
        public Text mPrice;
        public Text mAdPrice;
        public Text mOwnedNum;
        public Text mTextOnlyShow;
        public Text mExpireText;
        public Text mGemPrice;

        public Button mSkinPurchase;
        public Button mSkinSwitch;
        public Button mBtnAd;
        public Button mBtnOnlyShow;
        public Button mGemButton;
        public GameObject OwnedArea;
        private string mSkinId;

        /// <summary>
        /// Rebinds the cell to row idx. It returns without changes when the controller is missing
        /// or idx is past the end of the list.
        /// </summary>
        private void ScrollCellIndex(int idx)
        {
            if (StoreSkinController.Instance == null)
            {
                return;
            }

            List<ItemEntry> entries = StoreSkinController.Instance.mSyrunEntries;
            if (idx >= entries.Count)
                return;
            mSkinId = entries[idx].Id;
            mSkinName.text = entries[idx].Name;
            mPrice.text = entries[idx].Price == 0 ? I18N.instance.getValue("^SKIN_FREE") : entries[idx].Price.ToString();
            mGemPrice.text = entries[idx].GemsPrice.ToString();
            mAdPrice.text = entries[idx].ViewAdRemain.ToString();

            // The owned count comes from UserDao, and the owned badge is hidden at zero.
            int num = UserDao.Instance.getItemCount(entries[idx].Id);
            OwnedArea.SetActive(num > 0);
            mOwnedNum.text = num.ToString();

            // Uses the same rarity and selection scheme as the skin cell: one of six backgrounds
            // for Rare 0 to 2, none for other values.
            mLevel0Bg.gameObject.SetActive(entries[idx].Rare == 0 && !entries[idx].Cur);
            mLevel0BgChoosed.gameObject.SetActive(entries[idx].Rare == 0 && entries[idx].Cur);
            mSkinBg.gameObject.SetActive(entries[idx].Rare == 1 && !entries[idx].Cur);
            mSkinBgChoosed.gameObject.SetActive(entries[idx].Rare == 1 && entries[idx].Cur);
            mRareBg.gameObject.SetActive(entries[idx].Rare == 2 && !entries[idx].Cur);
            mRareBgChoosed.gameObject.SetActive(entries[idx].Rare == 2 && entries[idx].Cur);

            // Chest entries hide all three buy buttons and show only the display button. For
            // example, a chest with Type 1 shows mBtnOnlyShow and not mSkinPurchase. For non-chest
            // rows, the Type 1 purchase button ignores Purchased.
            bool isChest = (entries[idx].PropBtnType == ItemEntry.BTN_TYPE.CHEST);
            mSkinPurchase.gameObject.SetActive(entries[idx].Type == 1 && !isChest);
            mBtnAd.gameObject.SetActive(!entries[idx].Purchased && entries[idx].Type == 2 && !isChest);
            mGemButton.gameObject.SetActive(entries[idx].Type == 20 && !isChest);
            mBtnOnlyShow.gameObject.SetActive(entries[idx].Type == 40 || isChest);
            mTextOnlyShow.text = entries[idx].SubDesc;

            gameObject.name = idx.ToString();
            mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/item/" + entries[idx].Id);

            mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/item/" + entries[idx].Id);
            if (entries[idx].Skills.Count > 0)
            {
                if (entries[idx].Skills[0].Id.Equals("0"))
                {
                    mSkillImage.gameObject.SetActive(false);
                }
                else
                {
                    mSkillImage.gameObject.SetActive(true);
                    mSkillImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + entries[idx].Skills[0].Id);
                }
            }
            else
            {
                mSkillImage.gameObject.SetActive(false);
            }
            mBtnAd.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mSkinPurchase.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);

            alignButton();

            // Listeners are replaced on every rebind, and each captures this row's idx.
            mSkinPurchase.onClick.RemoveAllListeners();
            mSkinPurchase.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchaseSyrug(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mGemButton.onClick.RemoveAllListeners();
            mGemButton.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchaseSyrug(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mBtnAd.onClick.RemoveAllListeners();
            mBtnAd.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onAdPurchaseSyrug(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mSkinSwitch.onClick.RemoveAllListeners();
            // A purchased item is used by id; otherwise the purchase flow opens. The click is
            // reported with category 2.
            mSkinSwitch.onClick.AddListener(() =>
            {
                if (entries[idx].Purchased)
                {
                    StoreSkinController.Instance.onUseSyrug(entries[idx].Id);
                }
                else
                {
                    StoreSkinController.Instance.onPurchaseSyrug(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
                reportItemClick(2, mSkinId);
            });
        }

        public override void alignButton()
        {
            LayoutAlignCenterMaker adAlign = mSkinPurchase.GetComponent<LayoutAlignCenterMaker>();
            LayoutAlignCenterMaker gemsAlign = mGemButton.GetComponent<LayoutAlignCenterMaker>();
            if (adAlign != null)
            {
                adAlign.alignCenter();
            }
            if (gemsAlign != null)
            {
                gemsAlign.alignCenter();
            }
        }
    }

    /// <summary>
    /// Cell for one tile row; keeps the bound TileEntry for getCurEntry.
    /// </summary>
    public class ScrollTileItemIndexCallback : BaseScrollIndexCallback
    {
        public Image mSkinImage;
        public Image mSkinBg;
        public Image mSkinBgChoosed;
        public Image mSkinSkillImage;
        public Image mRareBg;
        public Image mRareBgChoosed;
        public Image mLevel0Bg;
        public Image mLevel0BgChoosed;
        public Image mMyOwnedImage;
        public Image mTimeOwnedImage;
        public Image mImageIcon;
        public Text mSkinName;
        public Text mPrice;
        public Text mAdPrice;
        public Text mTextOnlyShow;
        public Text mExpireText;
        public Text mGemPrice;

        public Button mSkinPurchase;
        public Button mSkinSwitch;
        public Button mBtnAd;
        public Button mBtnOnlyShow;
        public Button mGemButton;
        private string mTileId;

        private TileEntry mTileEntry;

        /// <summary>
        /// Rebinds the cell to row idx of mTileEntries. It returns without changes when the
        /// controller is missing or idx is past the end.
        /// </summary>
        private void ScrollCellIndex(int idx)
        {
            if (StoreSkinController.Instance == null)
            {
                return;
            }

            List<TileEntry> entries = StoreSkinController.Instance.mTileEntries;
            if (idx >= entries.Count)
                return;
            mTileEntry = entries[idx];
            mTileId = entries[idx].Id;
            mSkinName.text = entries[idx].Name;
            mPrice.text = entries[idx].Price == 0 ? I18N.instance.getValue("^SKIN_FREE") : entries[idx].Price.ToString();
            mGemPrice.text = entries[idx].GemsPrice.ToString();
            mAdPrice.text = entries[idx].ViewAdRemain.ToString();

            mLevel0Bg.gameObject.SetActive(entries[idx].Rare == 0 && !entries[idx].Cur);
            mLevel0BgChoosed.gameObject.SetActive(entries[idx].Rare == 0 && entries[idx].Cur);
            mSkinBg.gameObject.SetActive(entries[idx].Rare == 1 && !entries[idx].Cur);
            mSkinBgChoosed.gameObject.SetActive(entries[idx].Rare == 1 && entries[idx].Cur);
            mRareBg.gameObject.SetActive(entries[idx].Rare == 2 && !entries[idx].Cur);
            mRareBgChoosed.gameObject.SetActive(entries[idx].Rare == 2 && entries[idx].Cur);

            // Button visibility follows the same Type rules as skins: 0 or 1 purchase, 2 ad, 20
            // gem, and 40 display-only.
            mSkinPurchase.gameObject.SetActive(!entries[idx].Purchased && (entries[idx].Type == 0 || entries[idx].Type == 1));
            mBtnAd.gameObject.SetActive(!entries[idx].Purchased && entries[idx].Type == 2);
            mGemButton.gameObject.SetActive(entries[idx].Type == 20);
            mBtnOnlyShow.gameObject.SetActive(entries[idx].Type == 40 && !entries[idx].Purchased);
            mMyOwnedImage.gameObject.SetActive(entries[idx].Purchased);
            mTextOnlyShow.text = entries[idx].SubDesc;

            // Rented tiles poll their countdown every second, starting immediately; other tiles
            // cancel any polling left from a previous row.
            if (UserDao.Instance.GetOwnedItemType(mTileId) == OwnedItemType.RentTimeLimit)
            {
                mExpireText.gameObject.SetActive(true);
                mTimeOwnedImage.gameObject.SetActive(true);
                InvokeRepeating("setCoolTimeText", 0f, 1.0F);
            }
            else
            {
                mExpireText.gameObject.SetActive(false);
                mTimeOwnedImage.gameObject.SetActive(false);
                CancelInvoke("setCoolTimeText");
            }
            gameObject.name = idx.ToString();

            // The main image always starts as the fixed "tile9" sprite. A per-tile "_c" icon is
            // drawn over it and hidden when the sprite is not found.
            mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/tiles/tile9");
            Sprite icon = AssetLoader.Instance.GetSprite("UISprites/tiles/tile" + entries[idx].Id + "_c");
            mImageIcon.gameObject.SetActive(icon != null);
            mImageIcon.sprite = icon;
            if (entries[idx].Skills.Count > 0)
            {
                if (entries[idx].Skills[0].Id.Equals("0"))
                {
                    mSkinSkillImage.gameObject.SetActive(false);
                }
                else
                {
                    mSkinSkillImage.gameObject.SetActive(true);
                    mSkinSkillImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + entries[idx].Skills[0].Id);
                }
            }
            else
            {
                mSkinSkillImage.gameObject.SetActive(false);
            }

            mBtnAd.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
            mSkinPurchase.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);

            alignButton();

            mSkinPurchase.onClick.RemoveAllListeners();
            mSkinPurchase.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchaseTile(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mGemButton.onClick.RemoveAllListeners();
            mGemButton.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onPurchaseTile(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mBtnAd.onClick.RemoveAllListeners();
            mBtnAd.onClick.AddListener(() =>
            {
                StoreSkinController.Instance.onAdPurchaseTile(idx);
                AudioManager.instance.PlayClickButtonAudio();
            });
            mSkinSwitch.onClick.RemoveAllListeners();
            // Owned or rented tiles are selected; any other tile opens the purchase flow. The
            // click is reported with category 1.
            mSkinSwitch.onClick.AddListener(() =>
            {
                if (entries[idx].Purchased || UserDao.Instance.GetOwnedItemType(mTileId) == OwnedItemType.RentTimeLimit)
                {
                    StoreSkinController.Instance.onSwitchTile(idx);
                }
                else
                {
                    StoreSkinController.Instance.onPurchaseTile(idx);
                }
                AudioManager.instance.PlayClickButtonAudio();
                reportItemClick(1, mTileId);
            });

            // Starting or stopping the preview cycle is deferred by 0.2 seconds instead of done
            // during binding.
            if (entries[idx].Cur)
            {
                Invoke("startSwitchImage", 0.2f);
            }
            else
            {
                Invoke("stopSwitchImage", 0.2f);
            }
        }

        /// <summary>
        /// A null countdown text ends polling, reloads the tile list and passes this tile id with
        /// false to the controller. Otherwise it shows the remaining time.
        /// </summary>
        private void setCoolTimeText()
        {
            string displayTimeText = DaysTimeFormatUtil.getItemCoolTimeText(mTileId);

            if (displayTimeText == null)
            {
                CancelInvoke("setCoolTimeText");
                StoreSkinController.Instance.loadTiles();
                StoreSkinController.Instance.addExpiredOrTimeLimitItemId(mTileId, false);
            }
            else
            {
                mExpireText.text = displayTimeText;
            }
        }

        public void startSwitchImage()
        {
            stopSwitchImage();
            InvokeRepeating("onSwitchImage", 2F, 2f);
        }

        public void stopSwitchImage()
        {
            CancelInvoke("onSwitchImage");
        }

        /// <summary>
        /// Picks a random preview from "tile1" to "tile16", with the upper bound excluded, and
        /// keeps the current sprite if the one picked is missing.
        /// </summary>
        private void onSwitchImage()
        {
            string skin_name = "UISprites/tiles/tile" + UnityEngine.Random.Range(1, 17);
            UnityEngine.Object skinAsset = AssetLoader.Instance.GetSprite(skin_name);
            if (skinAsset != null)
            {
                mSkinImage.sprite = skinAsset as Sprite;
            }
        }

        /// <summary>
        /// Returns the six backgrounds in the same order the skin cell uses.
        /// </summary>
        public override Image[] getRareBackgrounds()
        {
            return new Image[] { mLevel0Bg, mLevel0BgChoosed, mSkinBg, mSkinBgChoosed, mRareBg, mRareBgChoosed };
        }

        public override BaseEntry getCurEntry()
        {
            return mTileEntry;
        }

        public override void alignButton()
        {
            LayoutAlignCenterMaker adAlign = mSkinPurchase.GetComponent<LayoutAlignCenterMaker>();
            LayoutAlignCenterMaker gemsAlign = mGemButton.GetComponent<LayoutAlignCenterMaker>();
            if (adAlign != null)
            {
                adAlign.alignCenter();
            }
            if (gemsAlign != null)
            {
                gemsAlign.alignCenter();
            }
        }

    }
}
