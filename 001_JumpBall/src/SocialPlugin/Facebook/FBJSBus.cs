/*
 * Turns three values sent from the web page into a login: a token, a user id and an expiry. Each
 * receiver caches its value through FBHelper and sets one bit in mFlag. doLoginIn does nothing
 * until all three bits are set, so the values may arrive in any order.
 */
using UnityEngine;
using Facebook.Unity;

namespace SocialPlugin.Facebook {
	public class FBJSBus : MonoBehaviour {

		public static void OnFBJSInit() {
		}

		public static void OnFBJSLogin() {

		}

		public static void OnFBJSRequestPermission(string permission) {

		}

		/// <summary>
		/// Bit 0 marks the token, bit 1 the user id and bit 2 the expiry. The bits are never reset,
		/// so every later value repeats the login step.
		/// </summary>
		private int mFlag;
		private string FBUid;

		public void ReceiveFBJSTok(string tok) {
			DoReceiveFBJSTok(tok); 
			mFlag |= (1 << 0);
			doLoginIn ();
		}
		public void ReceiveFBJSUID(string uid) {
			DoReceiveFBJSUID(uid); 
			mFlag |= (1 << 1);
			FBUid = uid;
			doLoginIn ();
		}
		public void ReceiveFBJSEtime(string eTime) {
			DoReceiveFBJSEtime(eTime); 
			mFlag |= (1 << 2);
			doLoginIn ();
		}

		public void ReceiveFBSDKLoaedFlag(string nothing) {
		}

		private void doLoginIn() {
			// 0x7 means bits 0, 1 and 2 are all set.
			if ((mFlag & 0x7) != 0x7) {
				return;
			}

			if (FBUid != null) {
				UserManager.Instance.UpdateFB (FBHelper.getInstance().getLocalToken(), FBUid, false);
			}

			CartoonMenuController.instance.onFBLogin ();
		}

		public void DoReceiveFBJSTok(string tok) {
            FBHelper.getInstance().saveLocalTokenOnly(tok);
		}

		public void DoReceiveFBJSUID(string uid) {
            FBHelper.getInstance().saveLocalUIDOnly(uid);
            UserManager.saveLocalUID(uid);
		}

		/// <summary>
		/// The value received is seconds remaining, not an absolute time. It is made absolute by
		/// adding the current UTC epoch seconds: "3600" received at 1000 is stored as "4600". That
		/// is the form isAccessTokenExpiration compares against.
		/// </summary>
		public void DoReceiveFBJSEtime(string eTime) {
			long curTimestamp = global::Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
			long expTime = long.Parse (eTime);
            FBHelper.getInstance().saveLocalTokenET((expTime + curTimestamp).ToString());
		}
		
	}
}
