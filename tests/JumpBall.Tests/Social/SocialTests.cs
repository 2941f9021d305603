using System;
using System.IO;
using System.Linq;
using Ads;
using GameServer;
using SocialPlugin.Facebook;
using SocialPlugin.ShareSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Social
{
    /// <summary>
    /// Sign-in, sharing, ads and analytics from the menu, as the player's taps start them: what the stand-ins print
    /// and what the server stand-in keeps.
    /// </summary>
    public class SocialTests : GameTest
    {
        const string FbId = Facebook.Unity.FB.StandInUserId;

        /// <summary>A first run into the menu: a region and a nickname chosen.</summary>
        static void ToMenu()
        {
            TestHost.Boot();
            TestHost.RunUntil(() => Object.FindObjectOfType<RegionPopup>() != null, 20, "the region popup");
            TestHost.Tap("call RegionPopup.SwitchState 3");
            TestHost.RunUntil(() => Object.FindObjectOfType<YourNamePopup>() != null, 20, "the nickname popup");
            TestHost.Tap("type NameField Ann");
            TestHost.Tap("call YourNamePopup.YNConfirm");
            TestHost.RunUntil(() => CartoonMenuController.instance != null && !LoadingManagerFill.Instance.loadingCanvas.gameObject.activeInHierarchy, 60, "the menu");
        }

        static string[] Links => StandInServer.Record["links"].ValueAsArray().Select(l => l.ValueAsString()).ToArray();
        static string ServerName => StandInServer.Record["user_info"]["user_name"].ValueAsString();
        string Said(string prefix) => Log.Split('\n').Select(l => l.TrimEnd('\r')).LastOrDefault(l => l.StartsWith(prefix));

        // The menu's Facebook button: the SDK signs in, the account is linked on the server (POST /users/{id}/fb), the
        // profile's name and avatar follow (POST /users/{id}), the login goes to the Hola SDK and the button hides.
        [Fact]
        public void FacebookLoginLinksTheAccount()
        {
            ToMenu();
            var button = GameObject.Find("FBLoginBtn");
            Assert.Same(button, CartoonMenuController.instance.mFBLoginBtn);
            button.GetComponent<Button>().onClick.Invoke();
            TestHost.RunUntil(() => ServerName == Facebook.Unity.FB.StandInUserName, 5, "the linked name");
            Assert.Contains("facebook:" + FbId, Links);
            Assert.True(FBHelper.getInstance().isFBLogin());
            Assert.Equal(FbId, FBHelper.getInstance().getLocalUID());
            Assert.False(button.activeSelf);
            Assert.Contains("com.hola.account.HolaLogin.facebookLogin(" + UserDao.Instance.UserId + ", " + FbId, Log);
        }

        // The id is linked to another account (status 1): the alert offers logout (the session goes) or switch (the
        // forced link answers status 2 and that account replaces the local user).
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FacebookConflictLogsOutOrSwitches(bool switchAccount)
        {
            ToMenu();
            string me = UserDao.Instance.UserId;
            StandInServer.ThirdPartyIdOfOtherAccount = true;
            TestHost.Tap("call Start.SocialButtons.FacebookLogin");
            TestHost.RunUntil(() => Object.FindObjectOfType<AlertPopup>() != null, 5, "the conflict alert");
            Assert.Equal(Honeti.I18N.instance.getValue("^UM_FB_CONFLICT_MSG"), Object.FindObjectOfType<AlertPopup>().Descrioption.GetComponent<Text>().text);
            Assert.DoesNotContain("facebook:" + FbId, Links);
            TestHost.Tap(switchAccount ? "call AlertPopup.Confirm" : "call AlertPopup.Cancel");
            if (switchAccount)
            {
                TestHost.RunUntil(() => UserDao.Instance.UserId != me, 5, "the other account");
                Assert.Equal(StandInServer.Record["user_info"]["user_id"].ValueAsString(), UserDao.Instance.UserId);
                Assert.Contains("facebook:" + FbId, Links);
                Assert.True(FBHelper.getInstance().isFBLogin());
            }
            else
            {
                Engine.RunFor(1);
                Assert.Equal(me, UserDao.Instance.UserId);
                Assert.False(FBHelper.getInstance().isFBLogin());
                Assert.False(Facebook.Unity.FB.IsLoggedIn);
            }
        }

        // The web page hands token, id and seconds left to "FBJSBus" by name, in any order; once all three are in, the
        // account is linked with that token and the menu's button hides.
        [Fact]
        public void WebPageSignsInThroughFBJSBus()
        {
            ToMenu();
            var bus = GameObject.Find("FBJSBus");
            bus.SendMessage("ReceiveFBJSUID", FbId);
            bus.SendMessage("ReceiveFBJSTok", "EAAStandInWebPage");
            Engine.RunFor(1);
            Assert.Empty(Links);
            bus.SendMessage("ReceiveFBJSEtime", "3600");
            TestHost.RunUntil(() => Links.Contains("facebook:" + FbId), 5, "the link");
            Assert.Equal("EAAStandInWebPage", FBHelper.getInstance().getLocalToken());
            Assert.True(FBHelper.getInstance().isFBLogin());
            Assert.False(Facebook.Unity.FB.IsLoggedIn);
            Assert.False(CartoonMenuController.instance.mFBLoginBtn.activeSelf);
        }

        // Each Facebook action through FBHelper gives its result; signed out, an action signs in first.
        [Fact]
        public void FacebookActionsGiveTheirResults()
        {
            ToMenu();
            TestHost.Tap("call Start.SocialButtons.FacebookProfile");
            Assert.True(Facebook.Unity.FB.IsLoggedIn);
            Assert.Contains("\"name\":\"Stand-in Player\"", Said("[social] facebook profile:"));
            TestHost.Tap("call Start.SocialButtons.FacebookShare https://game.example/room");
            Assert.Matches("\"postId\":\"" + FbId + "_\\d+\"", Said("[social] facebook share:"));
            TestHost.Tap("call Start.SocialButtons.FacebookUploadPhoto https://share.example/resources/share.jpg");
            Assert.Equal("[social] facebook photo upload: (#200) Requires publish_actions permission.", Said("[social] facebook photo upload:"));
            TestHost.Tap("call Start.SocialButtons.FacebookCheckPermission publish_actions");
            Assert.Equal("[social] facebook permission publish_actions: DENIED", Said("[social] facebook permission publish_actions:"));
            TestHost.Tap("call Start.SocialButtons.FacebookRequestPermission publish_actions");
            TestHost.Tap("call Start.SocialButtons.FacebookUploadPhoto https://share.example/resources/share.jpg");
            Assert.Contains("\"post_id\":\"" + FbId + "_", Said("[social] facebook photo upload:"));
            TestHost.Tap("call Start.SocialButtons.FacebookPermissions");
            Assert.Contains("{\"permission\":\"publish_actions\",\"status\":\"granted\"}", Said("[social] facebook permissions:"));
            TestHost.Tap("call Start.SocialButtons.FacebookAvatar 100");
            Assert.Contains("\"width\":100", Said("[social] facebook avatar:"));
            TestHost.Tap("call Start.SocialButtons.FacebookFriends");
            Assert.Equal("[social] facebook friends: {\"data\":[]}", Said("[social] facebook friends:"));
            TestHost.Tap("call Start.SocialButtons.FacebookLogout");
            Assert.Equal("[social] facebook logout: signed out", Said("[social] facebook logout:"));
            Assert.Null(FBHelper.getInstance().getName());
        }

        // The China login button opens MainlandLoginPopup (its QQ button hidden); WeChat authorizes through ShareSDK,
        // the profile is kept and the login linked (POST /users/{id}/3rdlogin), then its name sent; QQ alike.
        [Fact]
        public void WeChatAndQQLogin()
        {
            ToMenu();
            GameObject.Find("MainlandLoginBtn").GetComponent<Button>().onClick.Invoke();
            var popup = Object.FindObjectOfType<MainlandLoginPopup>();
            Assert.False(popup.mQQBtn.gameObject.activeSelf);
            TestHost.Tap("call MainlandLoginPopup.loginWeChat");
            TestHost.RunUntil(() => ServerName == "Stand-in WeChat", 5, "the WeChat name");
            Assert.Contains("WeChat:oStandInWeChat000000000000001", Links);
            Assert.Null(Object.FindObjectOfType<MainlandLoginPopup>());
            TestHost.Tap("call CartoonMenuController.Login3rd QQ");
            TestHost.RunUntil(() => ServerName == "Stand-in QQ", 5, "the QQ name");
            Assert.Contains("QQ:5A5D1E0000000000000000000000QQ01", Links);
            Assert.Equal("https://thirdqq.qlogo.cn/standin/100", StandInServer.Record["user_info"]["avatar_url"].ValueAsString());
        }

        // A WeChat login linked to another account: logout clears the local WeChat session, switch takes that account.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThirdPartyConflictLogsOutOrSwitches(bool switchAccount)
        {
            ToMenu();
            string me = UserDao.Instance.UserId;
            StandInServer.ThirdPartyIdOfOtherAccount = true;
            TestHost.Tap("call CartoonMenuController.Login3rd WeChat");
            TestHost.RunUntil(() => Object.FindObjectOfType<AlertPopup>() != null, 5, "the conflict alert");
            TestHost.Tap(switchAccount ? "call AlertPopup.Confirm" : "call AlertPopup.Cancel");
            if (switchAccount)
            {
                TestHost.RunUntil(() => UserDao.Instance.UserId != me && ServerName == "Stand-in WeChat", 5, "the other account");
                Assert.Equal(StandInServer.Record["user_info"]["user_id"].ValueAsString(), UserDao.Instance.UserId);
            }
            else
            {
                Engine.RunFor(1);
                Assert.Equal(me, UserDao.Instance.UserId);
                Assert.False(CartoonMenuController.instance.mShareSDK.IsAuthorized(cn.sharesdk.unity3d.PlatformType.WeChat));
                Assert.Equal("", ShareSDKHelper.getInstance().getLocalToken(cn.sharesdk.unity3d.PlatformType.WeChat));
            }
        }

        // Twitter: fetching the e-mail signs in first, then composing posts the tweet.
        [Fact]
        public void TwitterEmailAndTweet()
        {
            ToMenu();
            TestHost.Tap("call Start.SocialButtons.TwitterEmail");
            Assert.Equal("[social] twitter e-mail: SUCCESS standin.player@example.com", Said("[social] twitter e-mail:"));
            TestHost.Tap("call Start.SocialButtons.TwitterTweet Jumping!");
            Assert.Matches(@"^\[social\] twitter tweet: SUCCESS \d+$", Said("[social] twitter tweet:"));
            Assert.Contains(": \"Jumping!\" #JumpBall", Said("[Twitter stand-in] tweet"));
        }

        // The menu's free gift: ADSABController allows the reward ad from the A/B config (show rate 100, 10 a day), the
        // ads stand-in plays it and the chain counts it; closed before the reward nothing is counted; past the cap no ad.
        [Fact]
        public void FreeGiftRewardAdAndItsGating()
        {
            ToMenu();
            Assert.True(ADSABController.getInstance().shouldShowRewardAd(1));
            TestHost.Tap("call DayTaskController.requireFreeGift");
            Assert.Equal(1, PlayerPrefs.GetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME));
            Assert.Contains("[PolyAD stand-in] reward given game_free_main", Log);
            Polymer.PolyADSDK.AvidlyRewardDidOpenCallback("game_free_main", "opened");
            Polymer.PolyADSDK.AvidlyRewardDidAbandonCallback("game_free_main", "closed");
            Assert.Equal(1, PlayerPrefs.GetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME));
            PlayerPrefs.SetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME, 10);
            int shown = Log.Split("reward ad opened").Length;
            TestHost.Tap("call DayTaskController.requireFreeGift");
            Assert.Equal(shown, Log.Split("reward ad opened").Length);
            PlayerPrefs.SetInt(ADSABController.CHECKING_AD_PLAY_TIME, 5);
            Assert.False(ADSABController.getInstance().shouldShowRewardAd(1));
        }

        // Analytics: each report goes to the Hola SDK through JNI as JSON on EventRepotController's base: U the player's id
        // (the local one, then the Facebook id once signed in), in a match also P (time slot) and G (game); the match's
        // periodic stats every 30 s of its clock; the offline revive interstitial reported (S 3) and then in its
        // cool-down. AppsFlyer gets the install at start and a purchase once billing has paid.
        [Fact]
        public void AnalyticsAndAttribution()
        {
            ToMenu();
            string local = UserManager.getLocalUID();
            Assert.Contains("logKeyMap(JBB01, {\"U\":\"" + local + "\",\"P\":0})", Log);
            Assert.Contains("[AppsFlyer stand-in] init " + AppsFlyerHelper.APPS_FLYER_KEY, Log);
            TestHost.Tap("call Start.SocialButtons.FacebookLogin");
            UserManager.Instance.completePhase();
            UserManager.Instance.initPhase();
            TestHost.Tap("call CartoonMenuController.VsBotBtnDidClicked");
            TestHost.Tap("call CanvasUseItemController.PlayDidClicked");
            TestHost.RunUntil(() => GameController.Instance != null && GameController.Instance.IsInitFinished, 60, "the round");
            var stats = new System.Text.RegularExpressions.Regex("logKeyMap\\(JBG11, \\{\"U\":\"" + FbId + "\",\"P\":[1-3],\"G\":\"[^\"]+\",\"C\":\\d+\\}\\)");
            TestHost.RunUntil(() => stats.IsMatch(Log), 45, "the stats after 30 s of the round");
            TestHost.Tap("call GameController.showGameReviveStoreAd");
            TestHost.Tap("call GameController.showGameReviveStoreAd");
            Assert.Single(Log.Split('\n'), l => l.Contains("[PolyAD stand-in] interstitial shown game_offline"));
            Assert.Contains("logKeyMap(JBS03, {\"U\":\"" + FbId + "\",\"S\":3,\"R\":0})", Log);

            AppsFlyer.TrackedEvents.Clear();
            IAPButtonStoreManager.Instance.PurchaseProduct("com.jumpball.gems60");
            Assert.Empty(AppsFlyer.TrackedEvents);
            UnityEngine.Purchasing.StandInStore.MarkPaid("com.jumpball.gems60");
            IAPButtonStoreManager.Instance.PurchaseProduct("com.jumpball.gems60");
            var purchase = Assert.Single(AppsFlyer.TrackedEvents);
            Assert.Equal("af_purchase", purchase.Key);
            Assert.Equal("com.jumpball.gems60", purchase.Value["af_content_id"]);
        }

        // The platform's own parts as far as their code goes here: the iOS plug-in's region and endpoint are "unknown" in
        // the user's record; no deep link at the menu; Settings hides ReplayKit's button and its tap opens nothing off
        // iOS; the China build's switch hides language, region, guide and restore; the chest's push prompt asks the
        // absent push service (denied) and reports the answer.
        [Fact]
        public void PlatformPartsAndTheChinaBuild()
        {
            ToMenu();
            Assert.Equal("unknown", StandInServer.Record["user_info"]["region_code"].ValueAsString());
            Assert.Equal("unknown", StandInServer.Record["user_info"]["endpoint_id"].ValueAsString());
            Assert.Contains("[UnityDeeplinks stand-in] no deep link", Log);
            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            var settings = Object.FindObjectOfType<SettingPopup>();
            Assert.False(settings.ReplayKitBtn.gameObject.activeSelf);
            int popups = Object.FindObjectsOfType<Popup>().Length;
            TestHost.Tap("call SettingPopup.ReplayBtDidClicked");
            Assert.Equal(popups, Object.FindObjectsOfType<Popup>().Length);
            Assert.True(settings.LangBtn.gameObject.activeSelf);
            settings.Close();
            Object.FindObjectOfType<ChinaPublish>().isChinaPublish = true;
            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            settings = Object.FindObjectOfType<SettingPopup>();
            Assert.All(new[] { settings.LangBtn, settings.RegionBtn, settings.GuideBtn, settings.RestoreBtn }, b => Assert.False(b.gameObject.activeSelf));
            Assert.Equal("标识号: " + UserDao.Instance.UserId, settings.UserId.text);

            UserManager.Instance.PushBeginnersToNextPhase();   // phase 1: the free newbie chest
            TestHost.Tap("call OpenTreasureController.OpenDidClicked");
            TestHost.RunUntil(() => Object.FindObjectOfType<TreasureController>() != null, 2, "the chest");
            TestHost.Tap("call TreasureController.requestPush");
            Assert.Contains("PushManager: push notifications are not available here; permission denied.", Log);
            Assert.Contains("logKeyMap(JBT10, {\"U\":\"" + UserManager.getLocalUID() + "\",\"B\":1})", Log);
        }
    }
}
