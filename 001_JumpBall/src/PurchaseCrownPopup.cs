/*
 * Shows one crown-table item with its name, sprite and description, picks a coin or gem buy button
 * from the entry's Type, and runs the purchase through UserManager. OpenWithData stores the item
 * id and the callbacks that PurchaseSkin and purchaseCoinsResult later read, so it must run before
 * either of them. PurchaseSkin checks the balance, then routes by ItemType. Prop purchases and gem
 * purchases come back through purchaseCoinsResult. Every other item is bought as a treasure, and
 * its result goes to OpenTreasureController instead.
 */
using Honeti;
using System;
using UnityEngine;
using UnityEngine.UI;
public class PurchaseCrownPopup : CustomPopup
{
    public Image mImage;

    public Text mNameText;

    public Text mDescText;

    public Text mPriceText;

    public Text mPriceText4Coin;

    public Button mSkinPurchase;

    public Button mSkinPurchaseWithCoin;

    /// <summary>
    /// Receives the success flag for every purchase that comes back through purchaseCoinsResult and
    /// is not coins-consume-prop.
    /// </summary>
    private Action<bool> mPurchasedAction;

    private Action mCancelAction;

    /// <summary>
    /// Together with mReturnIdAction, this reports the num and buy_item_id properties after a
    /// successful coins-consume-prop purchase.
    /// </summary>
    private Action<int> mSetCurrentNumAction;

    private Action<string> mReturnIdAction;

    private string mItemId;

    public void OpenWithData(string itemId, Action cancelAction, Action<bool> purchasedAction, Action<string> returnIdAction, Action<int> setCurrentNumAction)
    {
        this.mItemId = itemId;
        ItemEntry itemEntry = SkinDao.Instance.IdToCrownEntreisDic[itemId];
        this.mNameText.text = itemEntry.Name;
        this.mImage.sprite = AssetLoader.Instance.GetSprite("UISprites/item/" + itemId);
        this.mDescText.text = itemEntry.Desc;
        if (purchasedAction != null)
        {
            this.mPurchasedAction = purchasedAction;
        }
        if (cancelAction != null)
        {
            this.mCancelAction = cancelAction;
        }
        if (setCurrentNumAction != null)
        {
            this.mSetCurrentNumAction = setCurrentNumAction;
        }
        if (returnIdAction != null)
        {
            this.mReturnIdAction = returnIdAction;
        }
        // Type 1 shows the coin button and Type 20 the gem button; any other Type shows neither.
        // Both price texts are filled either way.
        this.mSkinPurchaseWithCoin.gameObject.SetActive(itemEntry.Type == 1);
        this.mSkinPurchase.gameObject.SetActive(itemEntry.Type == 20);
        this.mPriceText.text = itemEntry.GemsPrice.ToString();
        this.mPriceText4Coin.text = itemEntry.Price.ToString();
        // Centering runs after the price texts are set and before the popup opens.
        this.alignButton();
        this.Open();
    }

    public void CancelWithThis()
    {
        if (this.mCancelAction != null)
        {
            this.mCancelAction();
        }
        this.Close();
    }

    public void PurchaseSkin()
    {
        ItemEntry itemEntry = SkinDao.Instance.IdToCrownEntreisDic[this.mItemId];
        // The balance is checked in the currency that matches Type. For example, Type 20 with 30
        // gems and a GemsPrice of 50 fails and shows the gems alert. Other Types skip the check.
        if (((itemEntry.Type == 20 && UserDao.Instance.Gems < itemEntry.GemsPrice) || (itemEntry.Type == 1 && UserDao.Instance.MoneyInt < itemEntry.Price)))
        {

            string content = ((itemEntry.Type == 20) ? "^POPS_NOT_GEMS" : "^POPS_NOT_MONEY");
            PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue(content), null);
        }
        else
        {
            PopupsManager.Instance.OpenLoadingPopup(I18N.instance.getValue("^POPS_PLS_WAIT"));
            // Missing buy_item_id or num properties fall back to an empty id and 0, which are
            // passed to BuyItem and paid with money.
            if (itemEntry.ItemType.Equals("coins-consume-prop"))
            {
                string buyItemId = itemEntry.Properties.ContainsKey("buy_item_id") ? itemEntry.Properties["buy_item_id"].ValueAsString() : string.Empty;
                int num = itemEntry.Properties.ContainsKey("num") ? itemEntry.Properties["num"].ValueAsInt() : 0;
                UserManager.Instance.BuyItem(buyItemId, num, new UserManager.OnBuyItemComplete(this.purchaseCoinsResult), UserManager.BuyMethod.money);
            }
            else if (itemEntry.ItemType.Equals("gems-consume-coin"))
            {
                // Buys one unit of this entry itself, paid with gems.
                UserManager.Instance.BuyItem(itemEntry.Id, 1, new UserManager.OnBuyItemComplete(this.purchaseCoinsResult), UserManager.BuyMethod.gems);
            }
            else
            {
                // Records the treasure tier on OpenTreasureController before buying. A
                // treasure_type outside "0" to "4" leaves the previously recorded tier unchanged.
                switch((itemEntry.Properties["treasure_type"].ValueAsString()))
                {
                    case "0":
                        OpenTreasureController.Instance.lastBuyTreasureTypeType = TreasureType.Bronze;
                        break;
                    case "1":
                        OpenTreasureController.Instance.lastBuyTreasureTypeType = TreasureType.Silver;
                        break;
                    case "2":
                        OpenTreasureController.Instance.lastBuyTreasureTypeType = TreasureType.Gold;
                        break;
                    case "3":
                        OpenTreasureController.Instance.lastBuyTreasureTypeType = TreasureType.Magical;
                        break;
                    case "4":
                        OpenTreasureController.Instance.lastBuyTreasureTypeType = TreasureType.Spring;
                        break;
                    default:
                        break;
                }
                // The result goes to OpenTreasureController's callback, not to
                // purchaseCoinsResult, so none of this popup's callbacks run on this path.
                UserManager.Instance.BuyTreasure(itemEntry.Properties["treasure_type"].ValueAsString(), itemEntry.Id, new UserManager.OnBuyTreasureComplete(OpenTreasureController.Instance.BuyTreasureCallback));

            }
        }
    }

    private void purchaseCoinsResult(bool res)
    {
        // The entry is looked up again from the mItemId stored at open, because the callback
        // carries only a success flag.
        this.Close();
        PopupsManager.Instance.CloseLoadingPopup();
        ItemEntry itemEntry = SkinDao.Instance.IdToCrownEntreisDic[this.mItemId];
        if (itemEntry.ItemType.Equals("coins-consume-prop"))
        {
            if (!res)
            {
                PopupsManager.Instance.OpenOneAlertTitlePopup(I18N.instance.getValue("^MSG_NET_ERR"), null);
            }
            else
            {
                string buyItemId = itemEntry.Properties.ContainsKey("buy_item_id") ? itemEntry.Properties["buy_item_id"].ValueAsString() : string.Empty;
                int num = itemEntry.Properties.ContainsKey("num") ? itemEntry.Properties["num"].ValueAsInt() : 0;
                // On success, num and buy_item_id are derived again with the same defaults as in
                // PurchaseSkin and handed to the caller.
                if (this.mSetCurrentNumAction != null)
                {
                    this.mSetCurrentNumAction(num);
                }
                if (this.mReturnIdAction != null)
                {
                    this.mReturnIdAction(buyItemId);
                }
            }
        }
        else if (this.mPurchasedAction != null)
        {
            // Gem purchases forward both success and failure to the caller, and no network alert
            // is shown on this path.
            this.mPurchasedAction(res);
        }
    }

    private void Update()
    {
    }

    public void alignButton()
    {
        // A button without a LayoutAlignCenterMaker is skipped.
        LayoutAlignCenterMaker component = this.mSkinPurchase.GetComponent<LayoutAlignCenterMaker>();
        LayoutAlignCenterMaker component2 = this.mSkinPurchaseWithCoin.GetComponent<LayoutAlignCenterMaker>();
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
