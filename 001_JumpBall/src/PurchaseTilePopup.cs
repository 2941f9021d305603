/*
 * Displays a floor tile for sale with an optional skill, a cycling sample tile sprite and the
 * tile's own icon, and buys it through UserManager. OpenWithData stores the tile id, the entry and
 * the callbacks that PurchaseTile and onBuyResult use later. It also starts a one-second expiry
 * countdown for rented tiles and a two-second sprite cycle, and outAction cancels both before
 * closing. onBuyResult informs the caller on success and reports the outcome to the store
 * controller.
 */
using Honeti;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class PurchaseTilePopup : CustomPopup
{
    public Image mSkinImage;

    public Image mSkillImage;

    public Image mSkillBufImage;

    public Image mTileIcon;

    public Image mBackground;

    public Image mPurchasedBackground;

    public Text mSkinNameText;

    public Text mSkillDesc;

    public Text mSkillBuff;

    public Text mNoSkillDesc;

    public Text mExpireText;

    public Text mReadOnlyText;

    public Text mCoinsText;

    public Text mGemsText;

    public Text mDescText;

    public Button mSkinPurchase;

    public Button mPurchased;

    public Button mReadOnlyPurchased;

    public Button mGemsPurchase;

    public GameObject ExpireArea;

    private Action<string> mPurchasedAction;

    private Action mCancelAction;

    private string mSkinId;

    private TileEntry mTileEntry;

    public void OpenWithData(string skinId, string skillId, Action cancelAction, Action<string> purchasedAction)
    {
        this.mSkinId = skinId;
        // An unknown skill id gives null, and the skill widgets are then left as they were.
        SkillEntry skillEntry = (SkinDao.Instance.IdToSkllEntreisDic.ContainsKey(skillId)) ? SkinDao.Instance.IdToSkllEntreisDic[skillId] : null;
        TileEntry tileEntry = SkinDao.Instance.IdToTileEntreisDic[skinId];
        this.mTileEntry = tileEntry;
        this.mSkinNameText.text = tileEntry.Name;
        if (this.mDescText != null)
        {
            this.mDescText.text = tileEntry.Desc;
        }
        // The large image starts on tile9 and onSwitchImage swaps it later. The small icon uses
        // the tile's _c sprite and is hidden when that sprite is missing.
        this.mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/tiles/tile9");
        Sprite icon = AssetLoader.Instance.GetSprite("UISprites/tiles/tile" + skinId + "_c");
        this.mTileIcon.gameObject.SetActive(icon != null);
        this.mTileIcon.sprite = icon;
        // Each open starts the cycle again; the CancelInvoke in outAction stops it.
        this.startSwitchImage();
        if (skillEntry != null)
        {
            if (!skillEntry.Id.Equals("0"))
            {
                this.hasSkillArea(true);
                this.mSkillImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + skillEntry.Id);
                this.mSkillDesc.text = skillEntry.Desc;
                this.mSkillBuff.text = skillEntry.BuffDisplay;
                this.mSkillBuff.gameObject.SetActive(skillEntry.Buff > 0);
                this.mSkillBufImage.gameObject.SetActive(skillEntry.Buff > 0);
            }
            else
            {
                this.hasSkillArea(false);
                this.mNoSkillDesc.text = skillEntry.Desc;
                this.mSkillBuff.gameObject.SetActive(false);
                this.mSkillBufImage.gameObject.SetActive(false);
            }
        }
        if (purchasedAction != null)
        {
            this.mPurchasedAction = purchasedAction;
        }
        if (cancelAction != null)
        {
            this.mCancelAction = cancelAction;
        }
        // The countdown runs only for rented, unpurchased tiles, and setCoolTimeText ends it when
        // no text remains.
        if (!tileEntry.Purchased && UserDao.Instance.GetOwnedItemType(this.mSkinId) == OwnedItemType.RentTimeLimit)
        {
            this.ExpireArea.gameObject.SetActive(true);
            base.InvokeRepeating("setCoolTimeText", 0, 1);
        }
        else
        {
            this.ExpireArea.gameObject.SetActive(false);
        }
        // Unpurchased tiles show the gem button for Type 20, the coin button for Type 1 or the
        // read-only SubDesc button for Type 40.
        this.mGemsPurchase.gameObject.SetActive(!tileEntry.Purchased && tileEntry.Type == 20);
        this.mSkinPurchase.gameObject.SetActive(!tileEntry.Purchased && tileEntry.Type == 1);
        this.mReadOnlyPurchased.gameObject.SetActive(tileEntry.Type == 40 && !tileEntry.Purchased);
        this.mCoinsText.text = tileEntry.Price.ToString();
        this.mGemsText.text = tileEntry.GemsPrice.ToString();
        this.mReadOnlyText.text = tileEntry.SubDesc;
        this.alignButton();
        this.Open();
    }

    private void setCoolTimeText()
    {
        string itemCoolTimeText = DaysTimeFormatUtil.getItemCoolTimeText(this.mSkinId);
        // Null text means no remaining time, so the countdown stops repeating and the area is
        // hidden.
        if (itemCoolTimeText == null)
        {
            base.CancelInvoke("setCoolTimeText");
            this.ExpireArea.gameObject.SetActive(false);
        }
        else
        {
            this.mExpireText.text = itemCoolTimeText;
        }
    }

    private void hasSkillArea(bool visible)
    {
        this.mSkillImage.gameObject.SetActive(visible);
        this.mSkillDesc.gameObject.SetActive(visible);
        this.mNoSkillDesc.gameObject.SetActive(!visible);
    }

    public void outAction()
    {
        // Stops the countdown and the sprite cycle before closing.
        CancelInvoke();
        this.Close();
    }

    public void CancelWithThis()
    {
        this.outAction();
        if (this.mCancelAction != null)
        {
            this.mCancelAction();
        }
    }

    public void PurchaseTile()
    {
        // The affordability check compares the coin balance with the tile's Price.
        if (UserDao.Instance.MoneyInt < SkinDao.Instance.IdToTileEntreisDic[this.mSkinId].Price)
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^POPS_NOT_MONEY"), null);
        }
        else
        {
            PopupsManager.Instance.OpenLoadingPopup(I18N.instance.getValue("^POPS_PLS_WAIT"));
            // Any Type other than 1 pays with gems.
            UserManager.Instance.BuyTile(this.mSkinId, new UserManager.OnBuyTileComplete(this.onBuyResult), (this.mTileEntry.Type != 1) ? UserManager.BuyMethod.gems : UserManager.BuyMethod.money);
        }
    }

    public void onBuyResult(bool res)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        this.outAction();
        if (res)
        {
            this.mPurchasedAction(this.mSkinId);
        }
        else
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
        // The entry is looked up again by mSkinId to report Price and Rare under category 1, with
        // a result flag of 1 for success or 0 for failure.
        TileEntry tileEntry = SkinDao.Instance.IdToTileEntreisDic[this.mSkinId];
        Store.StoreSkinController.Instance.reportBuyRes(1, this.mSkinId, tileEntry.Price, tileEntry.Rare, (!res) ? 0 : 1, 0);
    }

    private void Update()
    {
    }

    public void startSwitchImage()
    {
        base.InvokeRepeating("onSwitchImage", 2, 2);
    }

    private void onSwitchImage()
    {
        // Int bounds give 1 to 16, so a random sample tile such as tile5 is shown, independent of
        // this tile's id. A missing sprite leaves the current image.
        string randomPath = "UISprites/tiles/tile" + UnityEngine.Random.Range(1, 17);
        UnityEngine.Object printOriginItem = AssetLoader.Instance.GetSprite(randomPath);
        if (printOriginItem != null)
            this.mSkinImage.sprite = printOriginItem as Sprite;
    }

    public void alignButton()
    {
        // A button without a LayoutAlignCenterMaker is skipped.
        LayoutAlignCenterMaker component = this.mSkinPurchase.GetComponent<LayoutAlignCenterMaker>();
        LayoutAlignCenterMaker component2 = this.mGemsPurchase.GetComponent<LayoutAlignCenterMaker>();
        if (component != null)
        {
            component.alignCenter();
        }
        if (component2 != null)
        {
            component2.alignCenter();
        }
    }
}
