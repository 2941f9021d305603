/*
 * A reward popup showing a bonus coin amount and an ad coin amount, with cancel, play-again and
 * ads buttons that use callbacks stored by OpenWithData.
 */
using System;
using Honeti;
using UnityEngine;
using UnityEngine.UI;
using JumpBall.Http;
using HutongGames.PlayMaker;

public class RewardCoinPopup : CustomPopup
{
	public GameObject mBonusCoin;
	public GameObject mAdsCoin;

	private Action<string> mPlayAgainAction = null;
	private Action<int> mAdsAction = null;
	private Action mCancelAction = null;
	private int mAdsCoinStr = 0;

	/// <summary>
	/// Fields are overwritten only with non-null callbacks, so passing null keeps the callback from
	/// an earlier open.
	/// </summary>
	public void OpenWithData (string BonusCoinStr,int AdsCoinStr,Action cancelAction,Action<string> playagainAction,Action<int> adsAction)
	{
		mAdsCoinStr = AdsCoinStr;
		Text awardCoin = mBonusCoin.GetComponent<Text> ();
		Text adsCoin = mAdsCoin.GetComponent<Text> ();
		awardCoin.text = BonusCoinStr;
		adsCoin.text = AdsCoinStr.ToString ();
		if (playagainAction != null) {
			mPlayAgainAction = playagainAction;
		}
		
		if (adsAction != null) {
			mAdsAction = adsAction;
		}

		if (cancelAction != null) {
			mCancelAction = cancelAction;
		}


		Open ();
	}
    
    public void CancelWithThis()
    {
		// The popup closes before the cancel callback runs.
		Close ();
		if (mCancelAction != null)
		{
			mCancelAction ();
		}
	}

	public void PlayAgain ()
	{
		if (mPlayAgainAction != null) {
			// Passes the displayed bonus text back as a string, not a parsed number.
			mPlayAgainAction (mBonusCoin.GetComponent<Text> ().text);
		}
	}

	public void ILikeAds ()
	{
		// Opens and closes the loading popup at once, then closes this popup and shows the alert
		// keyed ^POPS_GET_ENOUGH_COIN_TODAY.
		PopupsManager.Instance.OpenLoadingPopup (I18N.instance.getValue ("^POPS_PLS_WAIT"));
		PopupsManager.Instance.CloseLoadingPopup ();

		Close ();
		PopupsManager.Instance.OpenAlertTitlePopup (I18N.instance.getValue ("^POPS_GET_ENOUGH_COIN_TODAY"));
    }

}
