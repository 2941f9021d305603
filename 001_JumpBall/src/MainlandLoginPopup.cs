/*
 * Login chooser that stores QQ and WeChat callbacks; each button closes the popup before running
 * its callback. The QQ button is hidden every time the popup opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainlandLoginPopup : CustomPopup
{
    private System.Action mQQAction;
    private System.Action mWeChatAction;
    public Button mWechatBtn;
    public Button mQQBtn;

    public void OpenWithLoginAction(System.Action qqAction, System.Action weChatAction)
    {
        mQQAction = qqAction;
        mWeChatAction = weChatAction;
        mQQBtn.gameObject.SetActive(false);
        Open();
    }


    public void loginQQ ()
	{
		Close ();
		if (mQQAction != null) {
			mQQAction ();
		}
	}

	public void loginWeChat ()
	{
		Close ();
		if (mWeChatAction != null) {
			mWeChatAction ();
		}
	}
}
