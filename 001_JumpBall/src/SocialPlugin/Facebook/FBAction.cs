/*
 * Wraps Facebook SDK login and Graph API calls in small action objects that share one flow. Every
 * FBActionBase subclass loads the cached token and user id in its constructor. Its execute checks
 * whether that cached session is still valid and, if so, makes its request; otherwise it starts a
 * login whose callback saves the new token and then calls execute again. Results go to a
 * caller-supplied delegate, and null means the login failed. CheckPermissionAction is separate: it
 * asks FBHelper for the granted-permission list and reduces it to one state for a single
 * permission name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace SocialPlugin.Facebook {
	/// <summary>
	/// Reports whether one named permission is granted, as a single state passed to the callback.
	/// </summary>
	public class CheckPermissionAction {
		public enum CheckPermissionState {
			GRANTED,
			DENIED,
			ERROR,
		}
		private Action<CheckPermissionState> callback;
		private string permission;
		public CheckPermissionAction(string permission, Action<CheckPermissionState> callback) {
			this.permission = permission;
			this.callback = callback;
		}

		/// <summary>
		/// Does not check the session here; FBHelper.onFetchPermission handles the request and
		/// replies through onFetchPermissionCallBack.
		/// </summary>
		public void execute() {
			FBHelper.getInstance().onFetchPermission(onFetchPermissionCallBack);
		}

		/// <summary>
		/// A null, failed or cancelled result gives ERROR. A missing "data" key, or no entry with a
		/// matching permission name, gives DENIED. Only a matching entry whose status is "granted"
		/// gives GRANTED. Example: data [{permission:"email", status:"granted"}] checked for
		/// "email" gives GRANTED, and checked for "user_friends" gives DENIED.
		/// </summary>
		private void onFetchPermissionCallBack(IGraphResult res) {
			if (res == null || res.Error != null || res.Cancelled) {
				callback(CheckPermissionState.ERROR);
				return;
			}
			Dictionary<string, object> dict = res.ResultDictionary as Dictionary<string, object>;
			if (!dict.ContainsKey ("data")) {
				callback(CheckPermissionState.DENIED);
			} else {
				bool isGranted = false;
				List<object> dataList = dict ["data"] as List<object>;
				for(int i = 0; i < dataList.Count; i++) {
					Dictionary<string, object> permissionDict = dataList[i] as Dictionary<string, object>;
					string pString = permissionDict["permission"] as string;
					// Only the first entry with a matching name is used; the loop stops there.
					if(pString.Equals(permission)) {
						isGranted = permissionDict ["status"].Equals ("granted");
						break;
					}
				}
				callback (isGranted ? CheckPermissionState.GRANTED : CheckPermissionState.DENIED);
			}
		}
	}

	/// <summary>
	/// Shared base for the actions; mToken and mUserId are copies of the cached values and change
	/// only when initToken runs.
	/// </summary>
	public abstract class FBActionBase: MonoBehaviour, ISocialBase {
		private static string FB_PUBLISH_PERMISSION = "publish_actions";

        /// <summary>
        /// Default read scopes, used when onAuth is called without an explicit permission list.
        /// </summary>
        public static List<string> SCOPES = new List<string> (new string[]{"public_profile", "email"});
		protected  string mToken;

		protected string mUserId;

		public void initToken() {
			mToken = FBHelper.getInstance ().getLocalToken ();
			mUserId = FBHelper.getInstance().getLocalUID();
		}

		public void onAuth(FacebookDelegate<ILoginResult> callback) {
			onAuth (SCOPES, callback);
		}

		/// <summary>
		/// Uses a publish login if the list contains "publish_actions", and a read login for any
		/// other list.
		/// </summary>
		public void onAuth(List<string> permission, FacebookDelegate<ILoginResult> callback) {

			if (permission.Contains (FB_PUBLISH_PERMISSION)) {
				FB.LogInWithPublishPermissions (permission, callback);
			} else {
				FB.LogInWithReadPermissions (permission, callback);
			}

		}

		/// <summary>
		/// ILoginResult here is the method's own type parameter, not the Facebook.Unity interface,
		/// and result is not read. On a successful login this caches the token, the user id and the
		/// expiry as epoch seconds, refreshes mToken and mUserId, and then notifies UserManager.
		/// Subclasses call this first and then decide whether to retry.
		/// </summary>
		public virtual void onAuthCallback<ILoginResult>(ILoginResult result) {
			if (FB.IsLoggedIn) {
                AccessToken token = AccessToken.CurrentAccessToken;
				FBHelper.getInstance().saveLocalToken(token.TokenString, token.UserId);
				FBHelper.getInstance().saveLocalTokenET(global::Facebook.Unity.Utilities.TotalSeconds(token.ExpirationTime).ToString());
                UserManager.saveLocalUID(token.UserId);
				initToken ();
				// Runs after initToken, so the locally cached fields already hold the new token
				// when UserManager is notified.
				UserManager.Instance.UpdateFB (AccessToken.CurrentAccessToken.TokenString, token.UserId, false);
			} else {
				Debug.Log("Auth error/cancelled!");
			}
		}

		public virtual void execute() {
		}

		/// <summary>
		/// An empty or absent cached token counts as expired. Otherwise the stored expiry, in epoch
		/// seconds, is compared with the current UTC time: with an expiry of 1000 the token is live
		/// at 999 and expired at 1000. long.Parse throws if the stored expiry is not a number.
		/// </summary>
		protected bool isAccessTokenExpiration() {
			if (string.IsNullOrEmpty (FBHelper.getInstance ().getLocalToken ())) {
                return true;
            }
			long localET = long.Parse (FBHelper.getInstance().getLocalTokenET());

			long curTimestamp = global::Facebook.Unity.Utilities.TotalSeconds (System.DateTime.UtcNow);

			return localET <= curTimestamp;
		}
        public bool isSessionActive()
        {
            return !isAccessTokenExpiration();
        }

        /// <summary>
        /// Stricter than isSessionActive: it also requires the SDK itself to report a login, not
        /// just a cached token.
        /// </summary>
        public bool isSessionActiveAndLogin()
        {
            return (!isAccessTokenExpiration()) && FB.IsLoggedIn;
        }
	}

	/// <summary>
	/// Adds nothing to the base; constructing it only loads the cached token, and callers drive
	/// login through onAuth.
	/// </summary>
	public class FBAuthAction : FBActionBase {
		public FBAuthAction() {
			initToken ();
		}
	}

	/// <summary>
	/// Shares a link described by an FBFeedShareEntry, logging in first when needed.
	/// </summary>
	public class FBShareAction : FBActionBase { 
		
		private FBFeedShareEntry entry;

		private FacebookDelegate<IShareResult> shareCallback;

		private FacebookDelegate<IGraphResult> gCallback;

		public FBShareAction(FBFeedShareEntry entry, FacebookDelegate<IShareResult> callback, FacebookDelegate<IGraphResult> gCallback) : base() {
			initToken ();
			this.entry = entry;
			this.shareCallback = callback;
			this.gCallback = gCallback;
		}


		/// <summary>
		/// After a successful login execute runs again. On failure null goes to shareCallback if
		/// one is set, and to gCallback otherwise.
		/// </summary>
		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn) {
				execute ();
			} else {
				if (shareCallback != null)
					shareCallback (null);
				else
					gCallback (null);
			}
		}

		private void FBShareCallback(IShareResult res) {
			if (shareCallback != null)
				shareCallback (res);
		}

		private void FBGraphShareCallback(IGraphResult res) {
			if (gCallback != null)
				gCallback (res);
		}

		/// <summary>
		/// Needs both a valid cached token and an SDK login. The share sends the entry's link,
		/// name, description and picture.
		/// </summary>
		public override void execute () {
            if (isSessionActiveAndLogin())
            {
				FB.ShareLink (entry.link, entry.linkName, entry.linkDescription, entry.picture, FBShareCallback);
			
			} else {
                onAuth(onAuthCallback<ILoginResult>);
			}
		}


	}

	/// <summary>
	/// Posts a photo to the cached user's photos edge by URL.
	/// </summary>
	public class FBUploadPhotoAction : FBActionBase {

		private string mUrl;

		private FacebookDelegate<IGraphResult> gCallback;

		public FBUploadPhotoAction(FacebookDelegate<IGraphResult> gCallback, string url) : base() {
			initToken ();
			mUrl = url;
			this.gCallback = gCallback;
		}

		/// <summary>
		/// Retries when either the SDK login or the cached session is valid, so a still-valid
		/// cached token is enough to proceed.
		/// </summary>
		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn || isSessionActive()) {
				execute ();
			} else {
					gCallback (null);
			}
		}

		private void FBUploadCallback(IGraphResult res) {
			gCallback (res);
		}

		/// <summary>
		/// The photo URL and the cached token go in as form fields of the POST, not in the path.
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				Dictionary<string, string> formData = new Dictionary<string, string>();
				formData.Add("url", mUrl);
				formData.Add("access_token", mToken);
				FB.API ("/" + mUserId + "/photos", HttpMethod.POST, FBUploadCallback, formData);

			} else {
				onAuth(onAuthCallback<ILoginResult>);
			}
		}
	}

	/// <summary>
	/// Fetches the profile picture metadata at the requested width and height.
	/// </summary>
	public class FetchAvatarAction : FBActionBase {

		private FacebookDelegate<IGraphResult> callback;

		private int w, h;

		public FetchAvatarAction(FacebookDelegate<IGraphResult> callback, int w, int h) : base() {
			initToken();
			this.callback = callback;
			this.w = w;
			this.h = h;
		}

		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn) {
				execute ();
			} else {
				callback (null);
			}
		}

		private void FBFetchPCallback(IGraphResult res) {
			callback (res);
		}

		/// <summary>
		/// A cached token without an SDK login addresses the cached user id and puts the token in
		/// the query. An SDK login uses /me. Example: w=100, h=50 while logged in requests
		/// "/me/picture?redirect=false&amp;type=square&amp;height=50&amp;width=100".
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				if (!FB.IsLoggedIn) {
					FB.API ("/" + mUserId +"/picture?redirect=false&type=square&height=" + h + "&width=" + w + "&access_token=" + mToken, HttpMethod.GET, FBFetchPCallback);
				} else {
					FB.API ("/me/picture?redirect=false&type=square&height=" + h + "&width=" + w, HttpMethod.GET, FBFetchPCallback);
    			}
            } else {
                onAuth(onAuthCallback<ILoginResult>);
			}
		}
	}

	/// <summary>
	/// Fetches the friend list, either the invitable friends edge or the plain friends edge.
	/// </summary>
	public class FetchFriendAction : FBActionBase {

		public enum FETCH_FRIENDS_TYPE {
			INVITABLE,
			NORMAL,
		}

		private FacebookDelegate<IGraphResult> callback;

		private FETCH_FRIENDS_TYPE mFetchFType;

		/// <summary>
		/// Without an explicit type, it fetches invitable friends.
		/// </summary>
		public FetchFriendAction(FacebookDelegate<IGraphResult> callback) : this(callback, FETCH_FRIENDS_TYPE.INVITABLE) { }

		public FetchFriendAction(FacebookDelegate<IGraphResult> callback, FETCH_FRIENDS_TYPE type) : base() {
			initToken();
			this.callback = callback;
			mFetchFType = type;
		}

		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn) {
				execute ();
			} else {
				callback (null);
			}
		}

		private void FBFetchFCallback(IGraphResult res) {
			callback (res);
		}

		/// <summary>
		/// Uses the same path choice as FetchAvatarAction: the cached user id and token when the
		/// SDK is not logged in, /me when it is.
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				string suffix = (mFetchFType == FETCH_FRIENDS_TYPE.INVITABLE) ? "invitable_friends" : "friends";
				if (!FB.IsLoggedIn) {
					FB.API ("/" + mUserId +"/" + suffix + "?fields=id,name,picture&access_token=" + mToken, HttpMethod.GET, FBFetchFCallback);
				} else {
					FB.API ("/me/" + suffix + "?fields=id,name,picture", HttpMethod.GET, FBFetchFCallback);
				}
			} else {
                onAuth(onAuthCallback<ILoginResult>);
			}
		}
	}

	public class FetchPermissionAction : FBActionBase {

		private FacebookDelegate<IGraphResult> callback;

		public FetchPermissionAction(FacebookDelegate<IGraphResult> callback) : base() {
			initToken();
			this.callback = callback;
		}
        
		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn) {
				execute ();
			} else {
				callback (null);
			}
		}

		private void FBPermissonCallback(IGraphResult res) {
			callback (res);
		}

		/// <summary>
		/// Always uses the cached user id and token, whether or not the SDK reports a login.
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				FB.API("/" + mUserId + "/permissions?access_token=" + mToken, HttpMethod.GET, FBPermissonCallback);
			} else {
				onAuth(onAuthCallback<ILoginResult>);
			}
		}
	}

	public class FetchProfileAction : FBActionBase {

		 private FacebookDelegate<IGraphResult> callback;

		 public FetchProfileAction(FacebookDelegate<IGraphResult> callback) : base() {
			initToken();
			this.callback = callback;
		}

		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn) {
				execute ();
			} else {
				callback (null);
			}
		}

		private void FBFetchPCallback(IGraphResult res) {
			callback (res);
		}

		/// <summary>
		/// Asks for id, name, email and picture, using either the cached user id and token or /me.
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				if (!FB.IsLoggedIn) {
					FB.API ("/" + mUserId +"?fields=id,name,email,picture&access_token=" + mToken, HttpMethod.GET, FBFetchPCallback);
				} else {
					FB.API ("/me?fields=id,name,email,picture", HttpMethod.GET, FBFetchPCallback);
    			}
            } else {
                onAuth(onAuthCallback<ILoginResult>);
			}
		}
	}

	/// <summary>
	/// Ends the Facebook session and reports true or false to the callback.
	/// </summary>
	public class LogoutAction : FBActionBase {
		private Action<bool> callback;

		public LogoutAction(Action<bool> callback) : base() {
			initToken();
			this.callback = callback;
		}

		public override void onAuthCallback<ILoginResult>(ILoginResult result) {
			base.onAuthCallback (result);
			if (FB.IsLoggedIn || isSessionActive()) {
				execute ();
			} else {
				callback (false);
			}
		}

		/// <summary>
		/// Success comes only from a boolean "success" key in the result; a null result, a missing
		/// key or false all give false. The cached token is cleared only on success.
		/// </summary>
		private void FBCallback(IGraphResult res) {
			Dictionary<string, object> dict = null;
			if (res != null)
				dict = res.ResultDictionary as Dictionary<string, object>;
			bool isSucc = false;
			if (dict != null)
				isSucc = dict.ContainsKey ("success") ? (bool)dict ["success"] : isSucc;

			if (isSucc) 
				FBHelper.getInstance ().clearLocalToken ();
			callback (isSucc);
		}

		/// <summary>
		/// Without an SDK login, it revokes the app's permissions with a DELETE on the cached user.
		/// With one, it calls FB.LogOut and reports true at once, leaving the cached token in
		/// place.
		/// </summary>
		public override void execute () {
			if (isSessionActive()) {
				if (!FB.IsLoggedIn) {
					FB.API ("/" + mUserId +"/permissions?access_token=" + mToken, HttpMethod.DELETE, FBCallback);
				} else {
					FB.LogOut ();
					if (callback != null)
						callback (true);
				}
			} else {
				onAuth(onAuthCallback<ILoginResult>);
            }
        }
	}

    /// <summary>
    /// Logs in with an explicit permission list and hands the raw login result back to the caller.
    /// </summary>
    public class RequestPermissionAction : FBActionBase
    {
        private FacebookDelegate<global::Facebook.Unity.ILoginResult> callback;

		private List<string> permission;

        public RequestPermissionAction(List<string> permission, FacebookDelegate<global::Facebook.Unity.ILoginResult> callback) : base()
        {
            initToken();
			this.permission = permission;
            this.callback = callback;
        }

        /// <summary>
        /// Always calls back, whether the login succeeded or not. The cast through object turns the
        /// generic parameter back into the Facebook.Unity login result type.
        /// </summary>
        public override void onAuthCallback<ILoginResult>(ILoginResult result)
        {
            base.onAuthCallback(result);
            callback((global::Facebook.Unity.ILoginResult)(object)result);
        }
        
        /// <summary>
        /// Skips the session check and always starts a login with the stored permission list.
        /// </summary>
        public override void execute()
        {
			onAuth(permission, onAuthCallback<global::Facebook.Unity.ILoginResult>);
        }
    }
}
