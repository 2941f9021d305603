/*
 * Boots the game through TestHost and drives it frame by frame with Engine, acting as a player
 * through tap commands ("call Type.Method arg", "type Field text") and checking scenes,
 * singletons, PlayerPrefs, files and the StandInServer's record. The private helpers chain into
 * one flow: ChooseRegion answers the region popup and waits for the nickname popup and language
 * file, Nickname confirms a name, and FirstRun adds the wait for the menu. Failures are injected
 * before boot through the beforeHost action (StandInServer.FailPaths, JUMPBALL_DATA), or by
 * setting UNITY_APP_VERSION. Second-run tests boot again with secondRun: true and rely on what the
 * first run saved.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Honeti;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Boot
{
    /// <summary>The boot, from the splash to the main menu, through the Loading scene's builders and a player's taps.</summary>
    public class BootTests : GameTest
    {
        /// <summary>
        /// Setting a variable to null removes it from the process, so a version override or a
        /// copied data folder set by one test does not reach the next test's boot.
        /// </summary>
        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
            Environment.SetEnvironmentVariable("JUMPBALL_DATA", null);
            base.Dispose();
        }

        /// <summary>
        /// Returns null when no such object exists, which the tests read as "that popup is not
        /// shown".
        /// </summary>
        static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        /// <summary>A first run up to the nickname popup: the region popup answered with that server state.</summary>
        static void ChooseRegion(int serverState, Action beforeHost = null)
        {
            // beforeHost is passed on to the boot, so failure paths or a data folder set there are
            // already in place when the game starts.
            TestHost.Boot(beforeHost: beforeHost);
            TestHost.RunUntil(() => Find<RegionPopup>() != null, 20, "the region popup");
            // The state picks the region: in these tests 0 gives the spring theme, while 3 and 4
            // give the global one.
            TestHost.Tap("call RegionPopup.SwitchState " + serverState);
            TestHost.RunUntil(() => Find<YourNamePopup>() != null, 20, "the nickname popup");
            // Also waiting for the language file lets Translated resolve keys as soon as
            // ChooseRegion returns.
            TestHost.RunUntil(() => I18N.instance._languageFile != null, 10, "the language file");
        }

        static void Nickname(string name)
        {
            // The three frames let the confirmation take effect, so a caller can check at once
            // whether the popup closed or shows an error.
            TestHost.Tap("type NameField " + name);
            TestHost.Tap("call YourNamePopup.YNConfirm");
            Engine.RunFrames(3);
        }

        static string Translated(string key)
        {
            // A key returned unchanged means it has no translation, so the assert fails there
            // instead of letting later comparisons match the raw key.
            string text = I18N.instance.getValue(key);
            Assert.NotEqual(key, text);
            return text;
        }

        static bool InMenu()
        {
            // The menu counts as reached only when the loading canvas is hidden, not merely when
            // the CartoonMenu scene is active.
            return SceneManager.GetActiveScene().name == "CartoonMenu" && LoadingManagerFill.Instance != null
                && !LoadingManagerFill.Instance.loadingCanvas.gameObject.activeInHierarchy;
        }

        static void FirstRun(int serverState = 3, string name = "Ann", Action beforeHost = null)
        {
            // The defaults are region state 3, which gives the global theme, and the nickname
            // "Ann", which is not taken.
            ChooseRegion(serverState, beforeHost);
            Nickname(name);
            TestHost.RunUntil(InMenu, 30, "the menu");
        }

        [Fact]
        public void Splash_FadesInAndOut_ThenHandsOffToTheLoadingScreen()
        {
            TestHost.Boot();
            var splash = Find<SplashScreen>();
            var logo = splash.m_fadeInImages[0];
            TestHost.RunUntil(() => logo.color.a >= 1f, 2, "the logo to fade in");
            TestHost.RunUntil(() =>
            {
                // Checked on every poll, so the region popup must not appear at any point while
                // the splash panel is still active.
                Assert.Null(Find<RegionPopup>());   // nothing covers the splash
                return !splash.m_splashScreenPanel.activeSelf;
            }, 5, "the splash to end");
            // By the end the logo has faded back out, and the loading screen has already set a
            // tip.
            Assert.True(logo.color.a < 0.05f);
            Assert.NotEqual("", LoadingManagerFill.Instance.tipsText.tipsText.text);
            TestHost.RunUntil(() => Find<RegionPopup>() != null, 2, "the loading screen's region popup");
        }

        [Fact]
        public void Managers_AreMadeOnce_AndThePopupsManagerFollowsTheTheme()
        {
            TestHost.Boot();
            // Before any region is chosen, the plain PopupsManager prefab is the one in use.
            Assert.Equal("PopupsManager(Clone)", PopupsManager.Instance.name);
            var nm = NetworkManager.Instance;
            // The network manager's own view must be the one registered under id 10.
            Assert.Same(nm.GetComponent<PhotonView>(), PhotonView.Find(10));
            Assert.NotNull(nm.fsmMain);
            Assert.NotNull(nm.fsmConnect);
            TestHost.RunUntil(() => Find<RegionPopup>() != null, 20, "the region popup");
            TestHost.Tap("call RegionPopup.SwitchState 0");   // China: the spring theme
            TestHost.RunUntil(() => Find<YourNamePopup>() != null, 20, "the nickname popup");
            Nickname("Ann");
            TestHost.RunUntil(InMenu, 30, "the menu");
            // Choosing state 0 switches the theme to spring, and the PopupsManager is replaced by
            // the spring prefab's clone.
            Assert.Equal("spring", com.talrevex.mekuru.GameUtils.UIVersion);
            Assert.Equal("PopupsManager_spring(Clone)", PopupsManager.Instance.name);
            // Exactly one of each manager must exist after the scene change to the menu.
            Assert.Single(Object.FindObjectsOfType<PopupsManager>());
            foreach (var type in new[] { typeof(NetworkManager), typeof(UserManager), typeof(GlobalConfigManager), typeof(I18N),
                typeof(LangController), typeof(ActiveWindowManager), typeof(UnityDeeplinks), typeof(AssetLoader), typeof(DownloadFiles),
                typeof(ChinaPublish), typeof(AudioManager) })
                Assert.Single(Object.FindObjectsOfType(type));
            Assert.Null(Find<iBeaconReceiver>());   // the beacon object is the iPhone's only
            // One frame lets the copied creator start, and the UserManager count must still be
            // one.
            Object.Instantiate(NetworkManagerCreator.Instance.gameObject);   // a later creator makes nothing
            Engine.RunFrame();
            Assert.Single(Object.FindObjectsOfType<UserManager>());

            // The second boot reads the saved region, so the spring theme returns without the
            // region popup.
            TestHost.Boot(secondRun: true);   // the saved region's theme
            TestHost.RunUntil(InMenu, 30, "the menu on a second run");
            Assert.Equal("PopupsManager_spring(Clone)", PopupsManager.Instance.name);
            Assert.Same(LoadingManagerFill.Instance.backgroundSpringSprite, LoadingManagerFill.Instance.background.sprite);
        }

        [Fact]
        public void RemoteConfig_IsFetchedAppliedAndCached()
        {
            TestHost.Boot();
            TestHost.RunUntil(() => GlobalConfigManager.GlobalConfig != null, 5, "the remote config");
            var config = StandInServer.RemoteConfig;
            Assert.Equal(config["feedback_url"].ValueAsString(), GlobalConfigManager.Instance.feedbackUrl);
            Assert.Equal(config["offline_coins"].ValueAsArray().Select(c => c.ValueAsInt()), GlobalConfigManager.sOfflineRankCoins);
            Assert.Equal(config["switch"]["rate"].ValueAsBoolean(), GlobalConfigManager.sEnableRate);
            // Both sides are written out again through ToJson, so the cached string is compared by
            // content in one format.
            Assert.Equal(config.ToJson(), LitJson.JsonMapper.ToObject(PlayerPrefs.GetString("GLOBAL_CONFIG")).ToJson());
        }

        [Fact]
        public void RemoteConfig_AppOlderThanTheMinimum_ShowsTheUpgradeAlertAndGoesNoFurther()
        {
            // The shown comment treats the config's minimum as 1.0.0, so 0.9.0 counts as older and
            // the boot must stop at the upgrade alert.
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "0.9.0");   // the config's minimum is 1.0.0
            TestHost.Boot();
            TestHost.RunUntil(() => Find<AlertPopup>() != null, 5, "the upgrade alert");
            var alert = Find<AlertPopup>();
            Assert.Equal("Upgrade", alert.Title.GetComponent<Text>().text);
            Assert.Equal(StandInServer.RemoteConfig["upgrade"]["upgrade_info"].ValueAsString(), alert.Descrioption.GetComponent<Text>().text);
            TestHost.Tap("call AlertPopup.Confirm");
            // Confirming opens the upgrade URL, which the engine logs and the test finds in the
            // log.
            Assert.Contains("[Application.OpenURL] " + StandInServer.RemoteConfig["upgrade"]["upgrade_url"].ValueAsString(), log.ToString());
            // Six seconds later, no region popup and no server record show that the boot never
            // went past the alert.
            Engine.RunFor(6);
            Assert.Null(Find<RegionPopup>());
            Assert.Null(StandInServer.Record);
        }

        [Fact]
        public void RemoteConfig_RequestFails_TheCachedConfigIsUsed()
        {
            FirstRun();
            // The config request now fails with 500, as the logged line shows, so the feedback URL
            // can only come from the config cached on the first run.
            TestHost.Boot(secondRun: true, beforeHost: () => StandInServer.FailPaths.Add("/jumpball-conf"));
            TestHost.RunUntil(InMenu, 30, "the menu from the cached config");
            Assert.Contains("GET /jumpball-conf/1.0.0/android_conf.json -> 500", log.ToString());
            Assert.Equal(StandInServer.RemoteConfig["feedback_url"].ValueAsString(), GlobalConfigManager.Instance.feedbackUrl);
        }

        [Fact]
        public void Bundles_LoadOnceTheThemeIsKnown_AndSetUpI18NTheWordFilterAndAudio()
        {
            ChooseRegion(3);
            Assert.Equal("global", com.talrevex.mekuru.GameUtils.UIVersion);
            TestHost.RunUntil(() => LoadingManager.Instance.ToDebugString().Contains("\"uisprites\":true"), 10, "the bundles");
            Assert.NotNull(AudioManager.instance);
            Assert.NotNull(AssetLoader.Instance.GetAudioClip("bgm_menu1"));
            Translated("^LOAD_EXTRACTION");
            // The word list's first line is taken as a known blocked word, and "Ann" serves as an
            // allowed one.
            string badWord = File.ReadAllLines(Path.Combine(Engine.DataFolder, "AssetBundles/async_asset/pingbi.txt"))[0].Trim();
            Assert.True(PingBi.IsPingbi(badWord));
            Assert.False(PingBi.IsPingbi("Ann"));
            Assert.NotEmpty(JumpBall.Master.DynamicInfoUtility.RandomMapColors());
        }

        [Fact]
        public void Bundles_OneFailsToDownload_ItIsAskedForAgainAndTheLoadingEnds()
        {
            // The whole data folder is copied to a temp folder so that moving a bundle away does
            // not touch the shared data.
            string data = Engine.DataFolder, copy = Directory.CreateTempSubdirectory("jumpball-data-").FullName;
            foreach (var dir in Directory.GetDirectories(data, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(data, copy));
            foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories)) File.Copy(file, file.Replace(data, copy));
            string texture = Path.Combine(copy, "AssetBundles", "texture"), away = Path.Combine(copy, "texture");
            // Without the texture bundle folder, its download fails; moving it back later acts as
            // the network returning, and the loading must then ask for it again and finish.
            Directory.Move(texture, away);
            ChooseRegion(3, () => Environment.SetEnvironmentVariable("JUMPBALL_DATA", copy));
            TestHost.RunUntil(() => Log.Contains("Failed downloading bundle texture"), 10, "the failed bundle");
            Directory.Move(away, texture);   // the network back
            Nickname("Ann");
            TestHost.RunUntil(InMenu, 30, "the menu");
        }

        [Fact]
        public void Downloads_AreSavedWithTheirVersion_AndNotFetchedAgain()
        {
            FirstRun();
            var files = StandInServer.RemoteConfig["download_by_loading"].ValueAsArray();
            // The first file's path is kept so the test can overwrite that file before the second
            // run.
            string first = Path.Combine(Application.persistentDataPath, files[0]["local_path"].ValueAsString());
            foreach (var f in files)
            {
                string path = Path.Combine(Application.persistentDataPath, f["local_path"].ValueAsString());
                Assert.True(File.Exists(path), path);
                // Each download has a sidecar ".version" file that holds the config's version
                // number as text.
                Assert.Equal(f["version"].ValueAsInt().ToString(), File.ReadAllText(path + ".version"));
            }
            File.WriteAllText(first, "kept");
            TestHost.Boot(secondRun: true);
            TestHost.RunUntil(InMenu, 30, "the menu");
            // Content written by the test surviving the second boot shows that a file whose
            // version matches is not downloaded again.
            Assert.Equal("kept", File.ReadAllText(first));
        }

        [Fact]
        public void Downloads_AFailedDownload_TheLoadingStillEnds()
        {
            // FirstRun still has to reach the menu even though every download fails.
            FirstRun(beforeHost: () => StandInServer.FailPaths.Add("/downloads/"));
            var first = StandInServer.RemoteConfig["download_by_loading"].ValueAsArray()[0];
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, first["local_path"].ValueAsString())));
        }

        [Fact]
        public void RegionChoice_IsSavedAndPicksTheThemeAndShard()
        {
            ChooseRegion(4);   // Europe
            Assert.Equal(4, PlayerPrefs.GetInt("SERVER_SELECTION_STATE"));
            // The region choice also stores this flag as 1, beside the selected state.
            Assert.Equal(1, PlayerPrefs.GetInt("uServerAddressSet"));
            Assert.Equal("global", com.talrevex.mekuru.GameUtils.UIVersion);
            // State 4 picks the Ireland shard.
            Assert.Same(RestApi.RestApi.IrelandInstance, RestApi.RestApi.Instance);
            Assert.NotNull(StandInServer.Record);   // the user is created only once a region is chosen
        }

        [Fact]
        public void SignIn_FirstRunCreatesTheUserWithItsNickname_SecondRunPullsIt()
        {
            ChooseRegion(3);
            // Confirming with an empty field must keep the popup and show the translated
            // empty-name error.
            TestHost.Tap("call YourNamePopup.YNConfirm");   // nothing typed
            var error = Find<YourNamePopup>().ErrorMsg;
            Assert.True(error.activeSelf);
            Assert.Equal(Translated("^NICK_NAME_EMPTY"), error.GetComponent<Text>().text);
            Nickname("Ann");
            Assert.Null(Find<YourNamePopup>());
            TestHost.RunUntil(InMenu, 30, "the menu");
            var info = StandInServer.Record["user_info"];
            Assert.Equal("Ann", info["user_name"].ValueAsString());
            Assert.Equal("EN", info["language_code"].ValueAsString());
            Assert.Equal("android", info["platform"].ValueAsString());
            Assert.NotNull(info["region_code"]);
            Assert.NotNull(ConfigDao.Instance.Skins["skins"]);
            Assert.NotEmpty(UserManager.Instance.boardData["notices"].ValueAsArray());
            string id = UserDao.Instance.UserId;

            TestHost.Boot(secondRun: true);
            TestHost.RunUntil(InMenu, 30, "the menu on a second run");
            Assert.Null(Find<RegionPopup>());
            Assert.Equal(id, UserDao.Instance.UserId);
            Assert.Equal("Ann", UserDao.Instance.UserName);
            // After two runs the server holds one user, so the second run signed in without
            // creating another.
            Assert.Single(StandInServer.State["users"].ValueAsObject());
            Assert.Same(RestApi.RestApi.OregonInstance, RestApi.RestApi.Instance);   // (id - 10000) % 16 == 0
        }

        [Fact]
        public void SignIn_FirstRunCreateFails_ItIsSentAgainUntilTheUserExists()
        {
            TestHost.Boot(beforeHost: () => StandInServer.FailPaths.Add("/users"));
            TestHost.RunUntil(() => Find<RegionPopup>() != null, 20, "the region popup");
            TestHost.Tap("call RegionPopup.SwitchState 3");
            // While user creation fails, two seconds of play leave no record on the server.
            Engine.RunFor(2f);
            Assert.Null(StandInServer.Record);
            lock (StandInServer.FailPaths) StandInServer.FailPaths.Clear();
            TestHost.RunUntil(() => Find<YourNamePopup>() != null, 20, "the nickname popup");
            Nickname("Ann");
            TestHost.RunUntil(InMenu, 30, "the menu");
            Assert.Equal("Ann", UserDao.Instance.UserName);
        }

        [Fact]
        public void SignIn_TakenNickname_ShowsItsErrorAndKeepsThePopup()
        {
            ChooseRegion(3);
            // "Admin" is a name the server reports as taken.
            Nickname("Admin");
            var popup = Find<YourNamePopup>();
            Assert.NotNull(popup);
            Assert.Equal(Translated("^POPS_EXIST_NAME"), popup.ErrorMsg.GetComponent<Text>().text);
            Nickname("Ann");
            Assert.Null(Find<YourNamePopup>());
            Assert.Equal("Ann", StandInServer.Record["user_info"]["user_name"].ValueAsString());
        }

        [Fact]
        public void SignIn_ServerErrorOnASecondRun_TheCachedUserSignsIn()
        {
            FirstRun();
            TestHost.Boot(secondRun: true, beforeHost: () => StandInServer.FailPaths.Add("/users"));
            TestHost.RunUntil(InMenu, 30, "the menu with the cached user");
            // The cache fallback is recognised by its method name in the log.
            Assert.Contains("GetUserDelegateFromCache", log.ToString());
            Assert.Equal("Ann", UserDao.Instance.UserName);
        }

        [Fact]
        public void LoadingScreen_BarStageAndTipsMove_ThenTheMenuFadesInWithNoticesAndMusic()
        {
            TestHost.Boot();
            var fill = LoadingManagerFill.Instance;
            float bar = 0;
            var stages = new System.Collections.Generic.List<string>();
            var tips = new System.Collections.Generic.HashSet<string>();
            // Run on every poll: the bar must never go back, each change of stage text is appended
            // in order, and each visible tip is collected once; done is then passed through as the
            // stop condition.
            Func<bool, bool> watch = done =>
            {
                Assert.True(fill.loadingFillImage.fillAmount >= bar);
                bar = fill.loadingFillImage.fillAmount;
                if (stages.LastOrDefault() != fill.loadingTextDesc.text) stages.Add(fill.loadingTextDesc.text);
                if (fill.tipsText.gameObject.activeSelf) tips.Add(fill.tipsText.tipsText.text);
                return done;
            };
            // Engine.RunUntil returns false when time runs out, which is expected here: twelve
            // seconds idle at the region popup must pass with every watch check holding.
            Assert.False(Engine.RunUntil(() => watch(false), 12));   // the player reads the region popup a while
            TestHost.Tap("call RegionPopup.SwitchState 3");
            TestHost.RunUntil(() => watch(Find<YourNamePopup>() != null), 20, "the nickname popup");
            Nickname("Ann");
            TestHost.RunUntil(() => watch(InMenu()), 40, "the menu");
            // The bar must end full at 100%, the first stage must be the untranslated connect key,
            // and at least two different tips must have been shown.
            Assert.Equal(1f, bar);
            Assert.Equal("100%", fill.loadingTextPercent.text);
            Assert.Equal("^LOAD_CONNECT", stages[0]);
            Assert.Contains(Translated("^LOAD_EXTRACTION"), stages);
            Assert.True(tips.Count >= 2, string.Join("|", tips));
            var main = CartoonMenuController.instance.canvas.GetComponentsInChildren<CanvasGroup>().First(g => g.name == "Main");
            Assert.Equal(1f, main.alpha);
            Assert.NotNull(Find<BoardPopup>());
            // The first AudioSource on the audio manager is taken as the music source, and it must
            // be playing the first menu track.
            var bgm = AudioManager.instance.GetComponents<AudioSource>()[0];
            Assert.True(bgm.isPlaying);
            Assert.Same(AssetLoader.Instance.GetAudioClip("bgm_menu1"), bgm.clip);
        }
    }
}
