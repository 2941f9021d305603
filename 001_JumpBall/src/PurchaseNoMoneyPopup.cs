/*
 * Offers an unaffordable skin in exchange for watching ads, showing its name, its sprite and the
 * number of ads needed. When the ad option is chosen, it hands the stored index back to the
 * caller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class PurchaseNoMoneyPopup : CustomPopup
{
    public Image mSkinImage;

    public Text mSkinWithAdsCoinText;

    public Text mSkinName;

    private Action<int> mPurchasedWithAdsAction;

    private Action mCancelAction;

    private int mIndex;

    private int mViewAdNeed;

    public void OpenWithData(string skinName, int indx, int ViewAdNeed, string sId, Action cancelAction, Action<int> purchasedWithAdsAction)
    {
        this.mIndex = indx;
        this.mViewAdNeed = ViewAdNeed;
        this.mSkinName.text = skinName;
        this.mSkinWithAdsCoinText.text = this.mViewAdNeed.ToString();
        this.mSkinImage.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/skin" + sId);
        if (purchasedWithAdsAction != null)
        {
            this.mPurchasedWithAdsAction = purchasedWithAdsAction;
        }
        if (cancelAction != null)
        {
            this.mCancelAction = cancelAction;
        }
        this.Open();
    }

    public void CancelWithThis()
    {
        // Closes first, then runs the cancel callback.
        this.Close();
        if (this.mCancelAction != null)
        {
            this.mCancelAction();
        }
    }

    public void PurchaseSkinWithAds()
    {
        this.Close();
        // Hands back the index that was given to OpenWithData.
        this.mPurchasedWithAdsAction(this.mIndex);
    }
}
