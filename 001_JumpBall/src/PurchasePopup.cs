/*
 * Displays a skin with its skill, shadow and mask layers, offers buy buttons chosen by the skin's
 * Type and ownership, and buys it through UserManager. OpenWithData fills the view and starts two
 * timers: a once-per-second expiry countdown for rented skins and a two-second sprite cycle.
 * outAction cancels every pending invoke before closing, and both the cancel path and onBuyResult
 * go through it. Update polls the image panel's PlayMaker state machine and fires a rotate event
 * once it is idle or stopped. onBuyResult informs the caller on success and reports the outcome to
 * the store controller.
 */
using Honeti;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class PurchasePopup : CustomPopup
{
    public Image mSkinImage;

    public Image mSkillImage;

    public Image mSkillBufImage;

    public Image mShadowImage;

    public Image mCoverImage;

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

    public GameObject imagePanel;

    public Button mSkinPurchase;

    public Button mPurchased;

    public Button mReadOnlyPurchased;

    public Button mGemsPurchase;

    public GameObject ExpireArea;

    private Action<string> mPurchasedAction;

    private Action mCancelAction;

    private string mSkinId;

    /// <summary>
    /// Kept from OpenWithData for PurchaseSkin's choice of buy method and for the sprite cycle's
    /// suit and colour checks.
    /// </summary>
    private SkinEntry mSkinEntry;

    /// <summary>
    /// Stays true until the rotate event has been sent; it is set false at open for suits, so suits
    /// never rotate.
    /// </summary>
    private bool needRotateAction;

    public void OpenWithData(string skinId, string skillId, Action cancelAction, Action<string> purchasedAction)
    {
        this.mSkinId = skinId;
        SkillEntry skillEntry = SkinDao.Instance.IdToSkllEntreisDic[skillId];
        SkinEntry skinEntry = SkinDao.Instance.IdToSkinEntreisDic[skinId];
        this.mSkinEntry = skinEntry;
        this.mSkinNameText.text = skinEntry.Name;
        if (this.mDescText != null)
        {
            this.mDescText.text = skinEntry.Desc;
        }
        this.mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/skin" + skinId);

        // Suit sprites are drawn 10 percent larger and 15 units lower.
        if (skinEntry.Suit)
        {
            this.mSkinImage.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            this.mSkinImage.transform.localPosition = new Vector3(0, -15, 0);
        }

        // The shadow and cover layers show only for non-suit skins that have no ColorRelation
        // entries and are not listed in sNoShadowItem.
        bool visible = !skinEntry.Suit && skinEntry.ColorRelation.Count <= 0 && !Store.ScrollSkinItemIndexCallback.sNoShadowItem.Contains(skinEntry.Id);
        this.mCoverImage.gameObject.SetActive(visible);
        this.mShadowImage.gameObject.SetActive(visible);
        // With CustomMask set, the mask sprite is named by the skin id; otherwise the shared
        // default mask is used.
        this.mCoverImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/mask/" + (skinEntry.CustomMask ? skinEntry.Id : "default"));
        // Skill id "0" selects the no-skill layout, where only mNoSkillDesc shows, holding that
        // entry's description.
        if (!skillEntry.Id.Equals("0"))
        {
            this.hasSkillArea(true);
            this.mSkillImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + skillEntry.Id);
            this.mSkillDesc.text = skillEntry.Desc;
            this.mSkillBuff.text = skillEntry.BuffDisplay;
            // The buff text and icon appear only when Buff is positive.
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
        if (purchasedAction != null)
        {
            this.mPurchasedAction = purchasedAction;
        }
        if (cancelAction != null)
        {
            this.mCancelAction = cancelAction;
        }
        // The countdown starts at once and repeats every second; setCoolTimeText stops it itself
        // once no time text remains.
        if (!skinEntry.Purchased && UserDao.Instance.GetOwnedItemType(this.mSkinId) == OwnedItemType.RentTimeLimit)
        {
            this.ExpireArea.gameObject.SetActive(true);
            base.InvokeRepeating("setCoolTimeText", 0, 1);
        }
        else
        {
            this.ExpireArea.gameObject.SetActive(false);
        }
        this.needRotateAction = !skinEntry.Suit;

        // For an unpurchased skin, Type 20 shows the gem button, Type 1 the coin button and Type
        // 40 a read-only button labelled with SubDesc. A purchased skin shows none of the three.
        this.mGemsPurchase.gameObject.SetActive(!skinEntry.Purchased && skinEntry.Type == 20);
        this.mSkinPurchase.gameObject.SetActive(!skinEntry.Purchased && skinEntry.Type == 1);
        this.mReadOnlyPurchased.gameObject.SetActive(skinEntry.Type == 40 && !skinEntry.Purchased);
        this.mCoinsText.text = skinEntry.Price.ToString();
        this.mGemsText.text = skinEntry.GemsPrice.ToString();
        this.mReadOnlyText.text = skinEntry.SubDesc;
        this.alignButton();
        this.Open();
        // Sprite cycling begins after 2 seconds and repeats every 2 seconds until outAction
        // cancels it.
        base.InvokeRepeating("onSwitchImage", 2, 2);
    }

    private void setCoolTimeText()
    {
        // A null text ends the countdown and hides the expiry area.
        string itemCoolTimeText = DaysTimeFormatUtil.getItemCoolTimeText(this.mSkinId);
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
        // Cancels both the countdown and the sprite cycle, so neither keeps running after the
        // popup closes.
        CancelInvoke();
        this.Close();
    }

    public void CancelWithThis()
    {
        // Closes first, then runs the cancel callback.
        this.outAction();
        if (this.mCancelAction != null)
        {
            this.mCancelAction();
        }
    }

    public void PurchaseSkin()
    {
        // The affordability check compares the coin balance with Price.
        if (UserDao.Instance.MoneyInt < SkinDao.Instance.IdToSkinEntreisDic[this.mSkinId].Price)
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^POPS_NOT_MONEY"), null);
        }
        else
        {
            PopupsManager.Instance.OpenLoadingPopup(I18N.instance.getValue("^POPS_PLS_WAIT"));
            // Any Type other than 1 pays with gems.
            UserManager.Instance.BuySkin(this.mSkinId, new UserManager.OnBuySkinCompleteDelegate(this.onBuyResult), (this.mSkinEntry.Type != 1) ? UserManager.BuyMethod.gems : UserManager.BuyMethod.money);
        }
    }

    public void onBuyResult(bool res, string boughtSkinId)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        // Closing here stops the timers before the caller is told the result.
        this.outAction();
        if (res)
        {
            this.mPurchasedAction(this.mSkinId);
        }
        else
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
        // The report uses boughtSkinId from the callback rather than mSkinId. It sends Price,
        // category 0 and a result flag of 1 for success or 0 for failure.
        SkinEntry skinEntry = SkinDao.Instance.IdToSkinEntreisDic[boughtSkinId];
        Store.StoreSkinController.Instance.reportBuyRes(0, boughtSkinId, skinEntry.Price, skinEntry.Rare, (!res) ? 0 : 1, 0);
    }

    private void Update()
    {
        if (this.needRotateAction)
        {
            // Polled every frame. Once the state machine reaches idle or stop, onRotate sends the
            // event and clears the flag, so it fires only once per opening.
            if (this.getPMSState().Equals("idle") || this.getPMSState().Equals("stop"))
            {
                this.onRotate();
            }
        }
    }

    private void onRotate()
    {
        this.imagePanel.GetComponent<PlayMakerFSM>().SendEvent("PurchaseSkinPopup.SKIN_ROTATE_START");
        this.needRotateAction = false;
    }

    private string getPMSState()
    {
        if (this.imagePanel != null)
        {
            return this.imagePanel.GetComponent<PlayMakerFSM>().ActiveStateName;
        }
        // This fallback matches neither idle nor stop, so no rotation is sent when there is no
        // image panel.
        return "PMS no state";
    }

    private void onSwitchImage()
    {
        if (!mSkinEntry.Suit)
        {
            // Random.Range with int bounds returns 1 to 16, so one of sixteen colour variants is
            // tried, for example skin7/skin7_c12 for skin 7. A missing sprite leaves the current
            // image.
            string randomPath = "UISprites/skins/skin" + mSkinId + "/skin" + mSkinId + "_c" + UnityEngine.Random.Range(1, 17);
            UnityEngine.Object originSprite = AssetLoader.Instance.GetSprite(randomPath);
            if (originSprite != null)
            {
                // Skins with colour relations had the shadow and cover hidden at open; these
                // layers appear once a variant sprite loads.
                if (mSkinEntry.ColorRelation.Count > 0)
                {
                    this.mCoverImage.gameObject.SetActive(true);
                    this.mShadowImage.gameObject.SetActive(true);
                }
                mSkinImage.sprite = originSprite as Sprite;
            }
        }
    }

    public void alignButton()
    {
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
