/*
 * Sample calls into FBHelper that show the results in popups. It covers a link share, a profile
 * fetch, a permission fetch, and a photo upload followed by a share. The upload and the share are
 * chained: the photo id returned by the upload goes into the next share entry.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

namespace SocialPlugin.Facebook {
	public class FBHelperExample {
		public FBHelperExample() {
		}
		/// <summary>
		/// Builds an entry addressed to the cached user id, with a link and a picture, and passes
		/// both a share callback and a Graph callback.
		/// </summary>
		public void testFBShare() {
			FBFeedShareEntry fbentry = new FBFeedShareEntry (FBHelper.getInstance ().getLocalUID(), new System.Uri ("https://www.baidu.com/"), "ln", "lc", "ld", new System.Uri ("https://www.baidu.com/img/bd_logo1.png"));
			FBHelper.getInstance().onFeedShare (fbentry, FBShareCallback, FBShareWithGAPICallback);
		}

		/// <summary>
		/// A null result means the login step failed. Any other result, error or not, has its raw
		/// text shown.
		/// </summary>
		private void FBShareWithGAPICallback(IGraphResult res) {
			if (res == null) {
				PopupsManager.Instance.OpenOneAlertPopup(string.Empty, "Auth Error!", null);
				return;
			}
			PopupsManager.Instance.OpenAlertPopup (string.Empty, res.RawResult, null, null);
		}

		private void FBShareCallback(IShareResult res) {
			if (res == null) {
				PopupsManager.Instance.OpenOneAlertPopup(string.Empty, "Auth Error!", null);
				return;
			}
			PopupsManager.Instance.OpenAlertPopup (string.Empty, res.RawResult, null, null);
		}

		public void onFetchProfile() {
			FBHelper.getInstance ().getProfile (FBMeProfileCallBack);
		}

		private void FBMeProfileCallBack(IGraphResult res) {
			if (res == null) {
				PopupsManager.Instance.OpenOneAlertPopup(string.Empty, "Auth Error!", null);
				return;
			}
			PopupsManager.Instance.OpenAlertPopup (string.Empty, res.RawResult, null, null);
		}

		public void onUploadPhoto() {
			FBHelper.getInstance ().onUploadPhoto (upC, "http://images.example/uploads/sample.jpg");
		}

		/// <summary>
		/// Failed or cancelled uploads stop here. Otherwise the new photo's "id" goes in as
		/// mediaSource, with no picture URI, and only a Graph callback is given for the share.
		/// </summary>
		private void upC(IGraphResult res) {
			if (res == null || res.Error != null || res.Cancelled)
				return;

			Dictionary<string, object> dict = res.ResultDictionary as Dictionary<string, object>;
			string photoId = dict ["id"] as string;
			FBFeedShareEntry fbentry = new FBFeedShareEntry (FBHelper.getInstance ().getLocalUID(), new System.Uri ("https://www.baidu.com/"), "ln", "lc", "ld", null, photoId);

			FBHelper.getInstance().onFeedShare (fbentry, null, sC);
		}

		private void sC(IGraphResult res) {
		}

		public void onFetchPermission() {
			FBHelper.getInstance ().onFetchPermission (onFetchPermissionCallBack);
		}

		/// <summary>
		/// Sorts each permission entry into a granted or a denied list by whether its status is
		/// "granted".
		/// </summary>
		private void onFetchPermissionCallBack(IGraphResult res) {
			if (res == null || res.Error != null || res.Cancelled)
				return;
			
			Dictionary<string, object> dict = res.ResultDictionary as Dictionary<string, object>;
			if (dict.ContainsKey ("data")) {
				List<object> dataList = dict ["data"] as List<object>;
				List<string> deniedList = new List<string>();
				List<string> grantList = new List<string>();

				for(int i = 0; i < dataList.Count; i++) {
					Dictionary<string, object> permissionDict = dataList[i] as Dictionary<string, object>;
					if(permissionDict["status"].Equals("granted")) {
						grantList.Add(permissionDict["permission"] as string);
					} else {
						deniedList.Add(permissionDict["permission"] as string);
					}
				}

				int count = grantList.Count;
			}
		}
	}
}
