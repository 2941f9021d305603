using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace SocialPlugin.Facebook {
	/// <summary>
	/// Lazy singleton over the Facebook SDK. The token, UID, expiry (absolute seconds) and the
	/// profile's name and avatar are kept in PlayerPrefs; each Graph call runs one action of
	/// FBAction.cs, which logs in first when the stored session is not active.
	/// </summary>
	public class FBHelper {
		private static FBHelper sInstance;

		private static string PREFS_FB_TOKEN_KEY = "uFBToken";
		private static string PREFS_FB_UID_KEY = "uFBUID";
		private static string PREFS_FB_TOKEN_ET_KEY = "uFBTokenET";
		private static string PREFS_FB_NAME_KEY = "uFBName";
		private static string PREFS_FB_PIC_KEY = "uFBPic";

		private bool mFetchingProfile;

		private FBHelper() {
			if (!FB.IsInitialized)
				FB.Init();
		}

		public static FBHelper getInstance() {
			if (sInstance == null) {
				sInstance = new FBHelper();
			}
			return sInstance;
		}

		public string getLocalToken() {
			return PlayerPrefs.GetString(PREFS_FB_TOKEN_KEY, null);
		}

		public string getLocalUID() {
			return PlayerPrefs.GetString(PREFS_FB_UID_KEY, null);
		}

		/// <summary>
		/// An expiry never saved reads as "0", that is already expired.
		/// </summary>
		public string getLocalTokenET() {
			return PlayerPrefs.GetString(PREFS_FB_TOKEN_ET_KEY, "0");
		}

		public void saveLocalToken(string token, string uid) {
			PlayerPrefs.SetString(PREFS_FB_TOKEN_KEY, token);
			setUID(uid);
			onSessionSaved();
		}

		public void saveLocalTokenOnly(string token) {
			PlayerPrefs.SetString(PREFS_FB_TOKEN_KEY, token);
			onSessionSaved();
		}

		public void saveLocalUIDOnly(string uid) {
			setUID(uid);
			onSessionSaved();
		}

		public void saveLocalTokenET(string et) {
			PlayerPrefs.SetString(PREFS_FB_TOKEN_ET_KEY, et);
			onSessionSaved();
		}

		/// <summary>
		/// Forgets the whole stored session, with the name and avatar of its account.
		/// </summary>
		public void clearLocalToken() {
			PlayerPrefs.DeleteKey(PREFS_FB_TOKEN_KEY);
			PlayerPrefs.DeleteKey(PREFS_FB_UID_KEY);
			PlayerPrefs.DeleteKey(PREFS_FB_TOKEN_ET_KEY);
			PlayerPrefs.DeleteKey(PREFS_FB_NAME_KEY);
			PlayerPrefs.DeleteKey(PREFS_FB_PIC_KEY);
		}

		/// <summary>
		/// Another UID is another account: its name and avatar are dropped until fetched again.
		/// </summary>
		private void setUID(string uid) {
			if (uid != getLocalUID()) {
				PlayerPrefs.DeleteKey(PREFS_FB_NAME_KEY);
				PlayerPrefs.DeleteKey(PREFS_FB_PIC_KEY);
			}
			PlayerPrefs.SetString(PREFS_FB_UID_KEY, uid);
		}

		/// <summary>
		/// Logged in while a token is stored and its expiry is still ahead.
		/// </summary>
		public bool isFBLogin() {
			long et;
			return !string.IsNullOrEmpty(getLocalToken()) && long.TryParse(getLocalTokenET(), out et)
				&& et > global::Facebook.Unity.Utilities.TotalSeconds(DateTime.UtcNow);
		}

		public bool IsAvatarNameGot {
			get { return PlayerPrefs.HasKey(PREFS_FB_NAME_KEY); }
		}

		public string getName() {
			return PlayerPrefs.GetString(PREFS_FB_NAME_KEY, null);
		}

		public string getAvatarUrl() {
			return PlayerPrefs.GetString(PREFS_FB_PIC_KEY, null);
		}

		/// <summary>
		/// Token, UID and expiry arrive in separate saves (in any order from the web page). Once
		/// they make a live session and the account's name is unknown, the profile is fetched.
		/// </summary>
		private void onSessionSaved() {
			if (mFetchingProfile || IsAvatarNameGot || string.IsNullOrEmpty(getLocalUID()) || !isFBLogin())
				return;
			mFetchingProfile = true;
			getProfile(onProfileCallback);
		}

		/// <summary>
		/// Keeps the name and the avatar URL (picture.data.url), then lets UserManager send them to
		/// the game server, which it does once its own Facebook update has succeeded.
		/// </summary>
		private void onProfileCallback(IGraphResult res) {
			mFetchingProfile = false;
			if (res == null || res.Error != null || res.Cancelled)
				return;
			Dictionary<string, object> dict = res.ResultDictionary as Dictionary<string, object>;
			object v;
			Dictionary<string, object> pic = dict.TryGetValue("picture", out v) ? v as Dictionary<string, object> : null;
			Dictionary<string, object> picData = (pic != null && pic.TryGetValue("data", out v)) ? v as Dictionary<string, object> : null;
			PlayerPrefs.SetString(PREFS_FB_PIC_KEY, (picData != null && picData.TryGetValue("url", out v)) ? v as string : string.Empty);
			PlayerPrefs.SetString(PREFS_FB_NAME_KEY, dict.TryGetValue("name", out v) ? v as string : string.Empty);
			if (UserManager.Instance != null)
				UserManager.Instance.UpdateFBNameAvatar();
		}

		/// <summary>
		/// With no session at all there is nothing to sign out of, so only the local data goes;
		/// otherwise LogoutAction signs out and the local data goes once it reports success.
		/// </summary>
		public void onLogout() {
			if (!FB.IsLoggedIn && !isFBLogin()) {
				clearLocalToken();
				return;
			}
			new LogoutAction(onLogoutCallback).execute();
		}

		private void onLogoutCallback(bool isSucc) {
			if (isSucc)
				clearLocalToken();
		}

		public void onFeedShare(FBFeedShareEntry entry, FacebookDelegate<IShareResult> callback, FacebookDelegate<IGraphResult> gCallback) {
			new FBShareAction(entry, callback, gCallback).execute();
		}

		public void onUploadPhoto(FacebookDelegate<IGraphResult> callback, string url) {
			new FBUploadPhotoAction(callback, url).execute();
		}

		public void onRequestPermission(List<string> permission, FacebookDelegate<ILoginResult> callback) {
			new RequestPermissionAction(permission, callback).execute();
		}

		public void onFetchPermission(FacebookDelegate<IGraphResult> callback) {
			new FetchPermissionAction(callback).execute();
		}

		public void getProfile(FacebookDelegate<IGraphResult> callback) {
			new FetchProfileAction(callback).execute();
		}
	}
}
