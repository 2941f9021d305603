/*
 * Firework prop button. It loads the owned count from UserDao, and the button and count text are
 * opaque when the prop is usable, translucent otherwise. Using it consumes one through
 * UserManager, enters cooldown and tweens the mask's Y scale from full to zero over S_CD_TIME; the
 * tween's completion calls resetData, which reloads the count and ends the cooldown.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PropFireWork : GamePropBase
{
	public Text mFireWorkNum;
	public Image mMaskImg;

	public Sprite mPressedSprite;
	public Sprite mNormalSprite;

	bool mInCDTime = false;
	int mMyFireWorksNum = 0;
	/// <summary>
	/// Cooldown length in seconds, used as the mask tween's duration.
	/// </summary>
	static float S_CD_TIME = 1f;

	void Start ()
	{
		resetData ();
	}

	private void setFireWorkPropUI ()
	{
		Color tempColor = Color.black; 
		ColorUtility.TryParseHtmlString (canUseFireWork () ? "#FFFFFFFF" : "#ffffff88", out tempColor);
		GetComponent<ETCButton> ().normalColor = tempColor;
		GetComponent<ETCButton> ().pressedColor = tempColor;
		mFireWorkNum.color = tempColor;

		GetComponent<ETCButton> ().pressedSprite = mPressedSprite;
		setFireWorkNumUI ();
	}

	private void setFireWorkNumUI ()
	{
		mFireWorkNum.text = mMyFireWorksNum.ToString ();
	}

	private void resetData ()
	{
		// The count is reloaded from the stored inventory rather than kept from the local
		// decrement.
		mMyFireWorksNum = UserDao.Instance.getItemCount (mPropId);

		mInCDTime = false;
		setFireWorkPropUI ();
	}
	
	private void useFireWork (int num)
	{
		UserManager.Instance.UseItem (mPropId, num, null);
		mMyFireWorksNum -= num;
		setFireWorkNumUI ();
	}

	public bool canUseFireWork ()
	{ 
		return !mInCDTime && mMyFireWorksNum > 0;
	}

	public void doCDLoading ()
	{
		useFireWork (1);

		mInCDTime = true;
		mMaskImg.transform.localScale = Vector3.one;

		// While cooling down, pressing shows the normal sprite; setFireWorkPropUI restores the
		// pressed sprite.
		GetComponent<ETCButton> ().pressedSprite = mNormalSprite;

		Hashtable reahideParams = new Hashtable ();
		reahideParams.Add ("time", S_CD_TIME);
		reahideParams.Add ("loopType", "none");
		reahideParams.Add ("y", 0);
		reahideParams.Add ("easetype", iTween.EaseType.easeOutQuad);
		reahideParams.Add ("oncompletetarget", gameObject);
		reahideParams.Add ("oncomplete", "resetData");
		iTween.ScaleTo (mMaskImg.gameObject, reahideParams);
	}
}
