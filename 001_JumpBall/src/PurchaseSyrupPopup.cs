/*
 * Shows a consumable from the store controller's syrup table with its skill, the owned count and a
 * price scaled by quantity, and buys the chosen quantity through UserManager. The quantity lives
 * only in mSyrupPruchaseNum's text. setPurchaseData writes it along with the matching totals, and
 * getPurchaseNum parses it back for the add and subtract handlers, the purchase and the report.
 * onBuyResult closes the popup, passes the quantity and the item id to the caller on success, and
 * reports the outcome. goStoreSyrupTab sends the player to store tab 3 instead of buying.
 */
using Honeti;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class PurchaseSyrupPopup : CustomPopup
{
    public Image mSyrupImage;

    public Image mSkillImage;

    public Image mSkillBufImage;

    public Text mSyrupTotalPrice;

    public Text mSyrupPruchaseNum;

    public Text mSyrupName;

    public Text mOwnedNumText;

    public Text mReadOnlyText;

    public Text mReadOnlyBtnText;

    public Text mSkillDesc;

    public Text mSkillBuff;

    public Text mNoSkillDesc;

    public Text mGemsText;

    public Text mDescText;

    public Button mSyrupPurchase;

    public Button btnNumAdd;

    public Button btnNumDec;

    public Button mReadOnlyPurchased;

    public Button mGemsPurchase;

    public Button mReadOnlyBtn;

    public GameObject mNumArea;

    private ItemEntry mSyrupEntry;

    private Action<string> mPurchasedAction;

    private Action mCancelAction;

    private Action<int> mPurchasednum;

    public void OpenWithData(string syrupId, Action cancelAction, Action<string> purchasedAction, Action<int> purchasednum)
    {
        this.mSyrupEntry = Store.StoreSkinController.Instance.mIdToSyrunEntreisDic[syrupId];
        this.mSyrupName.text = this.mSyrupEntry.Name;
        if (this.mDescText != null)
        {
            // ink_bottle items show a fixed localized skill description instead of their own Desc.
            this.mDescText.text = (mSyrupEntry.ItemType.Equals("ink_bottle")) ? Honeti.I18N.instance.getValue("^SKILL_DESC_103") : mSyrupEntry.Desc;
        }
        // Only the first listed skill is shown. With no skill, or with skill id "0", the no-skill
        // layout is used, and its text is empty when there is no skill.
        SkillEntry skillEntry = (this.mSyrupEntry.Skills.Count > 0) ? this.mSyrupEntry.Skills[0] : null;
        if ((skillEntry != null && !skillEntry.Id.Equals("0")))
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
            this.mNoSkillDesc.text = (skillEntry != null) ? skillEntry.Desc : string.Empty;
            this.mSkillBuff.gameObject.SetActive(false);
            this.mSkillBufImage.gameObject.SetActive(false);
        }
        // Resets the quantity to 1, with matching totals, on every open.
        this.setPurchaseData(1);
        int num = UserDao.Instance.getItemCount(mSyrupEntry.Id);
        // The owned line is hidden when the count is 0.
        mOwnedNumText.gameObject.SetActive(num > 0);
        this.mOwnedNumText.text = Honeti.I18N.instance.getValue("^ITEM_OWNED") + num.ToString();
        this.mSyrupImage.sprite = AssetLoader.Instance.GetSprite("UISprites/item/" + syrupId);

        // The CHEST button type hides both buy buttons and shows the read-only SubDesc button, as
        // Type 40 does. In the "Arvin" scene, mReadOnlyBtn takes the place of mReadOnlyPurchased.
        bool isChestBtn = this.mSyrupEntry.PropBtnType == ItemEntry.BTN_TYPE.CHEST;
        this.mGemsPurchase.gameObject.SetActive(mSyrupEntry.Type == 20 && !isChestBtn);
        this.mSyrupPurchase.gameObject.SetActive(mSyrupEntry.Type == 1 && !isChestBtn);
        this.mReadOnlyPurchased.gameObject.SetActive((mSyrupEntry.Type == 40 || isChestBtn) && !SceneManager.GetActiveScene().name.Equals("Arvin"));
        this.mReadOnlyBtn.gameObject.SetActive((mSyrupEntry.Type == 40 || isChestBtn) && SceneManager.GetActiveScene().name.Equals("Arvin"));
        // The quantity controls start hidden on every open.
        this.mNumArea.SetActive(false);
        this.mReadOnlyText.text = this.mSyrupEntry.SubDesc;
        this.mReadOnlyBtnText.text = this.mSyrupEntry.SubDesc;
        if (purchasedAction != null)
        {
            this.mPurchasedAction = purchasedAction;
        }
        if (cancelAction != null)
        {
            this.mCancelAction = cancelAction;
        }
        if (purchasednum != null)
        {
            this.mPurchasednum = purchasednum;
        }
        this.alignButton();
        this.Open();
    }

    private void hasSkillArea(bool visible)
    {
        this.mSkillImage.gameObject.SetActive(visible);
        this.mSkillDesc.gameObject.SetActive(visible);
        this.mNoSkillDesc.gameObject.SetActive(!visible);
    }

    public void outAction()
    {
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

    public void PurchaseSyrup()
    {
        // The total cost is Price times quantity: a Price of 50 with a quantity of 3 needs 150
        // coins.
        if (UserDao.Instance.MoneyInt < this.mSyrupEntry.Price * this.getPurchaseNum())
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^POPS_NOT_MONEY"), null);
        }
        else
        {
            PopupsManager.Instance.OpenLoadingPopup(I18N.instance.getValue("^POPS_PLS_WAIT"));
            // Any Type other than 1 pays with gems.
            UserManager.Instance.BuyItem(this.mSyrupEntry.Id, this.getPurchaseNum(), new UserManager.OnBuyItemComplete(this.onBuyResult), (this.mSyrupEntry.Type != 1) ? UserManager.BuyMethod.gems : UserManager.BuyMethod.money);
        }
    }

    public void onBuyResult(bool res)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        // The quantity text still holds the bought amount after closing, which is what
        // getPurchaseNum reads below.
        this.outAction();
        if (res)
        {
            // The quantity callback runs before the id callback.
            this.mPurchasednum(this.getPurchaseNum());
            this.mPurchasedAction(this.mSyrupEntry.Id);
        }
        else
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
        // Reports category 2 with the total price, for example 150 for 3 units at 50, and a result
        // flag of 1 or 0.
        Store.StoreSkinController.Instance.reportBuyRes(2, this.mSyrupEntry.Id, this.mSyrupEntry.Price * this.getPurchaseNum(), this.mSyrupEntry.Rare, (!res) ? 0 : 1, 0);
    }

    private void setPurchaseData(int num)
    {
        this.mSyrupTotalPrice.text = (this.mSyrupEntry.Price * num).ToString();
        this.mGemsText.text = (this.mSyrupEntry.GemsPrice * num).ToString();
        this.mSyrupPruchaseNum.text = num.ToString();
    }

    /// <summary>
    /// Parses the label text. Only setPurchaseData writes it here, so it holds an integer from 1 to
    /// 99.
    /// </summary>
    private int getPurchaseNum()
    {
        return Int32.Parse(this.mSyrupPruchaseNum.text.ToString());
    }

    public void onSyrupNumAdd()
    {
        int num = this.getPurchaseNum();
        // The upper limit is 99: a press at 99 does nothing, and at 98 it moves to 99 and updates
        // both totals.
        if (num >= 99)
        {
            return;
        }
        this.setPurchaseData(++num);
    }

    public void onSyrupNumDec()
    {
        int num = this.getPurchaseNum();
        // The lower limit is 1, so the quantity never reaches 0.
        if (num <= 1)
        {
            return;
        }
        this.setPurchaseData(--num);
    }

    public void goStoreSyrupTab()
    {
        this.Close();
        // In the "Arvin" scene, the popup only closes.
        if (SceneManager.GetActiveScene().name.Equals("Arvin"))
        {
        }
        else if (!Store.StoreSkinController.isStoreOpen)
        {
            // If the store is closed, this hides the item-use canvas and opens the store at tab 3;
            // if it is open, it just switches to tab 3.
            CanvasUseItemController.instance.Hidden();
            CartoonMenuController.instance.openStore(3);
        }
        else
        {
            Store.StoreSkinController.Instance.onSwitchTab(3);
        }
    }

    private void Update()
    {
    }

    public void alignButton()
    {
        LayoutAlignCenterMaker component = this.mSyrupPurchase.GetComponent<LayoutAlignCenterMaker>();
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
