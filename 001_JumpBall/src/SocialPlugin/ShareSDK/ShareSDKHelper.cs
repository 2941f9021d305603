/*
 * Keeps ShareSDK login data for WeChat and QQ in PlayerPrefs under separate keys per platform.
 * Login happens in two steps in a fixed order: parseShareSDKAuthResult keeps the auth Hashtable in
 * memory, and parseShareSDKProfileResult later reads its token and openid and stores them with the
 * profile's name and avatar. Getters read those keys back; any other platform type is neither
 * stored nor read and returns null. Logout cancels the authorization and overwrites the stored
 * values with null.
 */
using UnityEngine;
using System.Collections;
using System;
using cn.sharesdk.unity3d;

namespace SocialPlugin.ShareSDK
{
    public class ShareSDKHelper
    {
        /// <summary>
        /// Created lazily on first use. The private constructor makes getInstance the only way to
        /// get an instance.
        /// </summary>
        private static ShareSDKHelper sInstance;

        /// <summary>
        /// Auth result kept between the two login steps; it is null until parseShareSDKAuthResult
        /// has run.
        /// </summary>
        private Hashtable mAuthResult;

		private static string PREFS_WECHAT_TOKEN_KEY = "uWeChatToken";
		private static string PREFS_QQ_TOKEN_KEY = "uQQToken";

		private static string PREFS_WECHAT_UID_KEY = "uWeChatUID";
		private static string PREFS_QQ_UID_KEY = "uQQUID";

		private static string PREFS_QQ_PIC_KEY = "uQQPic";
		private static string PREFS_QQ_NAME_KEY = "uQQName";

		private static string PREFS_WECHAT_PIC_KEY = "uWeChatPic";
		private static string PREFS_WECHAT_NAME_KEY = "uWeChatName";

		private ShareSDKHelper () {}

        public static ShareSDKHelper getInstance()
        {
            if (sInstance == null)
            {
                sInstance = new ShareSDKHelper();
            }
            return sInstance;
        }

        /// <summary>
        /// Platform types other than WeChat and QQ fall through without writing anything.
        /// </summary>
        private void saveLocalToken(PlatformType type, string token, string uid)
        {
            switch (type) {
			case PlatformType.WeChat:
				PlayerPrefs.SetString (PREFS_WECHAT_TOKEN_KEY, token);
				PlayerPrefs.SetString (PREFS_WECHAT_UID_KEY, uid);
				break;
			case PlatformType.QQ:
				PlayerPrefs.SetString (PREFS_QQ_TOKEN_KEY, token);
				PlayerPrefs.SetString (PREFS_QQ_UID_KEY, uid);
				break;
			}
        }

		private void saveUserProfile (PlatformType type, string name, string picUrl) {
			switch (type) {
			case PlatformType.WeChat:
				PlayerPrefs.SetString(PREFS_WECHAT_NAME_KEY, name);
				PlayerPrefs.SetString(PREFS_WECHAT_PIC_KEY, picUrl);
				break;
			case PlatformType.QQ:
				PlayerPrefs.SetString(PREFS_QQ_NAME_KEY, name);
				PlayerPrefs.SetString(PREFS_QQ_PIC_KEY, picUrl);
				break;
			}
		}

		private void clearLocalData(PlatformType type) {
			saveLocalToken (type, null, null);
			saveUserProfile (type, null, null);
		}

		/// <summary>
		/// Stores the result without reading it; the keys are read only in
		/// parseShareSDKProfileResult.
		/// </summary>
		public void parseShareSDKAuthResult (PlatformType type, Hashtable result, Action<PlatformType> calback) {
			mAuthResult = result;
			if (calback != null) {
				calback(type);
			}
		}

		/// <summary>
		/// Must follow parseShareSDKAuthResult, because it dereferences mAuthResult. A missing key
		/// is stored as an empty string. The avatar comes from "headimgurl" for WeChat and from
		/// "figureurl_qq_2" for QQ. The callback gets true on every path that reaches its end.
		/// </summary>
		public void parseShareSDKProfileResult (PlatformType type, Hashtable result, Action<bool> calback) {
			Debug.Log ("profile json = " + MiniJSON.jsonEncode(result));
			switch (type) {
			case PlatformType.WeChat:
				saveLocalToken(type, mAuthResult.ContainsKey("access_token") ? mAuthResult["access_token"].ToString() : string.Empty, 
                    mAuthResult.ContainsKey ("openid") ? mAuthResult ["openid"].ToString () : string.Empty);
				saveUserProfile (type, result.ContainsKey("nickname") ? result ["nickname"].ToString () : string.Empty, 
					result.ContainsKey("headimgurl") ? result ["headimgurl"].ToString () : string.Empty);
				break;
			case PlatformType.QQ:
				saveLocalToken(type, mAuthResult.ContainsKey("access_token") ? mAuthResult["access_token"].ToString() : string.Empty, 
					mAuthResult.ContainsKey("openid") ? mAuthResult ["openid"].ToString () : string.Empty);
				saveUserProfile (type, result.ContainsKey("nickname") ? result ["nickname"].ToString () : string.Empty, 
					result.ContainsKey("figureurl_qq_2") ? result ["figureurl_qq_2"].ToString () : string.Empty);
				break;
			}

			if (calback != null) {
				calback(true);
			}
		}

		/// <summary>
		/// Returns null for unsupported platforms, and PlayerPrefs' given default of null when
		/// nothing is stored.
		/// </summary>
		public string getLocalToken(PlatformType type) {
			string retStr = null;
			switch(type) {
			case PlatformType.WeChat:
				retStr = PlayerPrefs.GetString(PREFS_WECHAT_TOKEN_KEY, null);
				break;
			case PlatformType.QQ:
				retStr = PlayerPrefs.GetString(PREFS_QQ_TOKEN_KEY, null);
				break;
			}
			return retStr;
		}

		public string getLocalUID(PlatformType type) {
			string retStr = null;
			switch(type) {
			case PlatformType.WeChat:
				retStr = PlayerPrefs.GetString(PREFS_WECHAT_UID_KEY, null);
				break;
			case PlatformType.QQ:
				retStr = PlayerPrefs.GetString(PREFS_QQ_UID_KEY, null);
				break;
			}
			return retStr;
		}

		public string getName(PlatformType type) {
			string retStr = null;
			switch(type) {
			case PlatformType.WeChat:
				retStr = PlayerPrefs.GetString(PREFS_WECHAT_NAME_KEY, null);
				break;
			case PlatformType.QQ:
				retStr = PlayerPrefs.GetString(PREFS_QQ_NAME_KEY, null);
				break;
			}
			return retStr;
		}

		public string getAvatarUrl(PlatformType type) {
			string retStr = null;
			switch(type) {
			case PlatformType.WeChat:
				retStr = PlayerPrefs.GetString(PREFS_WECHAT_PIC_KEY, null);
				break;
			case PlatformType.QQ:
				retStr = PlayerPrefs.GetString(PREFS_QQ_PIC_KEY, null);
				break;
			}
			return retStr;
		}

		/// <summary>
		/// Cancels the SDK authorization before clearing the stored data, and reports true without
		/// checking the outcome.
		/// </summary>
		public void onLogout(cn.sharesdk.unity3d.ShareSDK ssdk, PlatformType type, Action<bool> callback = null) {
			ssdk.CancelAuthorize (type);
			clearLocalData (type);

			if (callback != null)
				callback (true);
		}
    }
}
