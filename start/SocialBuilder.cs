using System;
using System.Collections.Generic;
using Facebook.Unity;
using SocialPlugin.Facebook;
using SocialPlugin.TwitterSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Start.Ui;

namespace Start
{
    /// <summary>
    /// The sign-in, sharing and analytics objects of the menu and match scenes that no other builder holds.
    /// Menu: "ShareSDK" (the component CartoonMenuController.Login3rd authorizes WeChat/QQ with), "FBJSBus"
    /// (the web page's Facebook bridge, which the page calls by object name), the Facebook login button
    /// (CartoonMenuController.mFBLoginBtn) and the China login button (PopupsManager.OpenMainlandLoginPopup)
    /// under Canvas/Main, "SocialButtons" (handlers of the Facebook and Twitter actions no menu code starts), and
    /// AppsFlyerHelper unless one is alive.
    /// </summary>
    public static class SocialBuilder
    {
        public static void BuildMenuPart(GameObject menuRoot)
        {
            var menu = menuRoot.GetComponentInChildren<CartoonMenuController>(true);
            var sdk = Obj("ShareSDK", menuRoot.transform).AddComponent<cn.sharesdk.unity3d.ShareSDK>();
            Obj("FBJSBus", menuRoot.transform).AddComponent<FBJSBus>();
            var buttons = Obj("SocialButtons", menuRoot.transform).AddComponent<SocialButtons>();
            if (AppsFlyerHelper.instance == null) Obj("AppsFlyerHelper", menuRoot.transform).AddComponent<AppsFlyerHelper>();
            var main = menuRoot.transform.Find("Canvas/Main") ?? menuRoot.transform;
            var fbLogin = Btn("FBLoginBtn", main, buttons.FacebookLogin);
            Btn("MainlandLoginBtn", main, () => PopupsManager.Instance.OpenMainlandLoginPopup());
            menu.mShareSDK = sdk;
            menu.mFBLoginBtn = fbLogin.gameObject;
        }

        /// <summary>
        /// Nothing to add: the match's EventRepotController sits on GameController's object (ArvinScene puts it
        /// there), and sharing the result goes through FBHelper and NativeShare, which need no object.
        /// </summary>
        public static void BuildArvinPart(GameObject arvinRoot)
        {
        }

        static Button Btn(string name, Transform parent, UnityAction onClick) { return Ui.Btn(name, parent, null, onClick); }
    }

    /// <summary>
    /// The menu's buttons for the Facebook and Twitter actions: each runs the game's own action (FBAuthAction,
    /// FBHelper and the other FBActions, TwitterHelper) and prints its result as "[social] ...".
    /// </summary>
    public class SocialButtons : MonoBehaviour
    {
        /// <summary>
        /// mFBLoginBtn: FBAuthAction signs in and links the account (UserManager.UpdateFB); once signed in
        /// the menu hides the button, as after the web page's login (FBJSBus).
        /// </summary>
        public void FacebookLogin()
        {
            var auth = new FBAuthAction();
            auth.onAuth(r => { auth.onAuthCallback(r); Print("facebook login: " + (FB.IsLoggedIn ? "signed in" : "not signed in")); if (FB.IsLoggedIn) CartoonMenuController.instance.onFBLogin(); });
        }

        public void FacebookShare(string link)
        {
            var entry = new FBFeedShareEntry(FBHelper.getInstance().getLocalUID(), new Uri(link), "JumpBall.io", string.Empty, string.Empty);
            FBHelper.getInstance().onFeedShare(entry, r => Show("share", r), r => Show("share", r));
        }

        public void FacebookRequestPermission(string permission) { FBHelper.getInstance().onRequestPermission(new List<string> { permission }, r => Show("permission request", r)); }

        public void FacebookUploadPhoto(string url) { FBHelper.getInstance().onUploadPhoto(r => Show("photo upload", r), url); }

        public void FacebookAvatar(int size) { new FetchAvatarAction(r => Show("avatar", r), size, size).execute(); }

        public void FacebookFriends() { new FetchFriendAction(r => Show("friends", r)).execute(); }

        public void FacebookPermissions() { FBHelper.getInstance().onFetchPermission(r => Show("permissions", r)); }

        public void FacebookCheckPermission(string permission) { new CheckPermissionAction(permission, s => Print("facebook permission " + permission + ": " + s)).execute(); }

        public void FacebookProfile() { FBHelper.getInstance().getProfile(r => Show("profile", r)); }

        public void FacebookLogout()
        {
            FBHelper.getInstance().onLogout();
            Print("facebook logout: " + (FBHelper.getInstance().isFBLogin() ? "still signed in" : "signed out"));
        }

        public void TwitterEmail()
        {
            TwitterHelper.getInstance().fetchEmail(r => Print("twitter e-mail: " + (r == null ? "not signed in" : r.getStatus() + " " + (r.getEmail() ?? r.getError().message))));
        }

        public void TwitterTweet(string text)
        {
            var entry = new TweetEntry();
            entry.setText(text);
            entry.setHashTags(new[] { "#JumpBall" });
            TwitterHelper.getInstance().composeTweet(entry, r => Print("twitter tweet: " + (r == null ? "not signed in" : r.getStatus() + " " + (r.getTweetId() ?? r.getError()?.message))));
        }

        static void Show(string what, IResult r) { Print("facebook " + what + ": " + (r == null ? "not signed in" : r.Error ?? r.RawResult)); }

        static void Print(string s) { Debug.Log("[social] " + s); }
    }
}
