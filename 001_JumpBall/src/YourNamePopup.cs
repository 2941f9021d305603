/*
 * A name-registration popup: YNConfirm reads the typed name and requests user creation over HTTP
 * behind a loading popup. On success it passes the name and the returned token to the callback
 * given to YNOpen, then closes. On failure the popup stays open and shows a localized error.
 */
using System;
using Honeti;
using JumpBall.Http;
using JumpBall.Http.User;
using UnityEngine;
using UnityEngine.UI;

public class YourNamePopup : CustomPopup
{
	public GameObject NameField;
	public GameObject ErrorMsg;

	Action<string,string> YNConfirmCallback = null;
	void Start()
	{
		if (ErrorMsg != null) {
			ErrorMsg.SetActive (false);
		}
	}
	
	public void YNOpen (Action<string,string> confirmAction)
	{
		// A null action keeps any callback from an earlier open.
		if (confirmAction != null) {
			YNConfirmCallback= confirmAction;
		}
		
		Open ();
	}

	public void YNConfirm ()
	{
		String YourName = NameField.GetComponent<Text>().text;
		// Empty text shows the empty-name message and sends no request.
		if (YourName != null && !YourName.Equals (String.Empty)) {

			PopupsManager.Instance.OpenLoadingPopup (I18N.instance.getValue ("^POPS_REGISTERING"));
			SingletonMonoBehavior<HttpUserUtil, MonoBehaviour>.Instance.RequestCreateUser (YourName, delegate(
					HttpUserObject user) {

				PopupsManager.Instance.CloseLoadingPopup ();
				if (YNConfirmCallback != null) {
					YNConfirmCallback (YourName,user.Token);
				}
				// Close runs after the callback, so the callback sees the popup still open.
				Close ();
			}
			                        , delegate(JumpBall.Http.HttpRequestError error) {

				PopupsManager.Instance.CloseLoadingPopup ();
				
				// HTTP 409 with error code 1001 shows the name-exists message; any other failure
				// shows the network-error message.
				if (error.ResponseCode == 409 && error.ErrorCode == 1001) {
					ErrorMsg.GetComponent<Text> ().text = I18N.instance.getValue ("^POPS_EXIST_NAME");
				}
				else {
					ErrorMsg.GetComponent<Text> ().text = I18N.instance.getValue ("^MSG_NET_ERR");
				}
				ErrorMsg.SetActive (true);
			});

		} else {
			ErrorMsg.GetComponent<Text> ().text = I18N.instance.getValue ("^NICK_NAME_EMPTY");
			ErrorMsg.SetActive (true);
		}
	}


}
