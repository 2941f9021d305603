/*
 * Drives the main menu end to end: each test boots the game, reaches the CartoonMenu scene through
 * ToMenu, usually closes the notice boards, then taps buttons or calls handlers by name through
 * TestHost and checks labels, PlayerPrefs, UserDao's balances and the server's record. The helpers
 * look objects up in the live scene on every call, so each check reads the current state rather
 * than a cached reference. UseUp, OpenPicker and CloseNotices assume ToMenu has already run.
 * Server failures are injected through StandInServer.FailPaths and cleared within the same test.
 */
using System;
using System.IO;
using System.Linq;
using Ads;
using GameServer;
using Honeti;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Menu
{
    /// <summary>The main menu's jobs, from the boot through the CartoonMenu scene's builder and a player's taps.</summary>
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Unity's FindObjectOfType returns null when no active object of that type exists, so the
        /// tests read null as "this popup is closed".
        /// </summary>
        static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }
        /// <summary>
        /// Menu and Picker read the static instance on each access instead of caching it, so they
        /// follow whichever instance is current after a reboot.
        /// </summary>
        static CartoonMenuController Menu => CartoonMenuController.instance;
        static CanvasUseItemController Picker => CanvasUseItemController.instance;
        /// <summary>
        /// First throws if no ItemController with that id is in the scene, so this only works while
        /// the picker's item page is open.
        /// </summary>
        static ItemController Tile(string id) { return Object.FindObjectsOfType<ItemController>().First(i => i.itemId == id); }

        /// <summary>A first run (region, nickname) or the next one, up to the menu with its notices open.</summary>
        static void ToMenu(bool secondRun = false)
        {
            TestHost.Boot(secondRun);
            // Only a first run walks the region and nickname popups; the region must be answered
            // before the nickname popup appears, and each wait allows 20 s.
            if (!secondRun)
            {
                TestHost.RunUntil(() => Find<RegionPopup>() != null, 20, "the region popup");
                TestHost.Tap("call RegionPopup.SwitchState 2");
                TestHost.RunUntil(() => Find<YourNamePopup>() != null, 20, "the nickname popup");
                TestHost.Tap("type NameField Ann");
                TestHost.Tap("call YourNamePopup.YNConfirm");
            }
            // The menu counts as reached only once its scene is active and the loading canvas is
            // hidden, so later taps run against a visible menu.
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu"
                && !LoadingManagerFill.Instance.loadingCanvas.gameObject.activeInHierarchy, 60, "the menu");
        }

        static void CloseNotices()
        {
            // Each Cancel closes one board; the count of five bounds the loop, so it stops after
            // five taps even if boards remain.
            for (int i = 0; i < 5 && Find<BoardPopup>() != null; i++) TestHost.Tap("call BoardPopup.Cancel");
        }

        /// <summary>
        /// Every helper-driven wait in this class allows 5 s and labels the condition it waits for.
        /// </summary>
        static void Until(Func<bool> cond, string what) { TestHost.RunUntil(cond, 5, what); }

        /// <summary>What a match does with the chosen ink: it uses one, here the last.</summary>
        static void UseUp(string itemId)
        {
            // Uses the whole current count in one call, so the count can reach zero; with two
            // owned this is UseItem(itemId, 2).
            UserManager.Instance.UseItem(itemId, UserDao.Instance.getItemCount(itemId));
            Until(() => UserDao.Instance.getItemCount(itemId) == 0, "the item used up");
        }

        /// <summary>Vs bots, then the picker's item page, with no store opened in the scene before.</summary>
        static void OpenPicker()
        {
            // vsBotBtn first shows the difficulty panel; SwitchUI 1 then turns to the item page,
            // whose ItemControllers the picker checks need.
            TestHost.Tap("tap vsBotBtn");
            TestHost.Tap("call CanvasUseItemController.SwitchUI 1");
        }

        static bool Alert(string key)
        {
            // Compares against the localized text for the key, so the check holds in any active
            // language and matches any open AlertTitlePopup.
            return Object.FindObjectsOfType<AlertTitlePopup>().Any(p => p.Title.GetComponent<Text>().text == I18N.instance.getValue(key));
        }

        /// <summary>
        /// Reads the money kept in the server's record, as opposed to UserDao's local MoneyInt, so
        /// a test can check that both sides agree.
        /// </summary>
        static int ServerMoney => (int)StandInServer.Record["user_economic_info"]["money"];

        [Fact]
        public void Menu_ShowsTheBalancesAndTheLook_AndFollowsTheCoins()
        {
            ToMenu();
            Assert.Equal(ServerMoney.ToString(), Menu.mCoinText.text);
            Assert.Equal(((int)StandInServer.Record["user_economic_info"]["gems"]).ToString(), Menu.mGemText.text);
            Assert.Equal("0", Menu.modelController.ball);       // no skin chosen: the default one
            Assert.Equal("1", Menu.modelController.color);      // the random ink shows colour 1

            // Starting from 300 coins, one 2001 leaves 280, so it costs 20 here; the wait is on
            // UserDao, and the label and the server are checked afterwards.
            UserManager.Instance.BuyItem("2001", 1);             // coins spent elsewhere (the store's cell)
            Until(() => UserDao.Instance.MoneyInt == 280, "the purchase");
            Assert.Equal("280", Menu.mCoinText.text);
            Assert.Equal(280, ServerMoney);
        }

        [Fact]
        public void Notices_OpenByTheirAppearanceRule_AndTheirLinkOpensTheStoreOrAUrl()
        {
            // Re-queries on each call, so the list reflects boards closed since the last read.
            Func<string[]> titles = () => Object.FindObjectsOfType<BoardPopup>().Select(p => p.MainTitle.text).ToArray();
            ToMenu();
            Assert.Equal(new[] { "Welcome", "New tiles", "News" }, titles());   // once, every day, every start-up
            // boards[0] is the text notice and boards[1] the image notice, in the same order the
            // titles were just read.
            var boards = Object.FindObjectsOfType<BoardPopup>();
            Assert.True(boards[0].TxtObj.activeSelf && !boards[0].ImgObj.activeSelf);
            Assert.Equal("Paint the floor with your colour and stay on the map.", boards[0].ContentTxt.text);
            Assert.True(boards[1].ImgObj.activeSelf && !boards[1].TxtObj.activeSelf);

            // Opening the store closes this board: one frame later only the two other notices
            // remain.
            boards[1].ImgBtDidClicked();                                         // "tile3001": the store
            Assert.True(global::Store.StoreSkinController.isStoreOpen);
            Assert.True(CartoonMenuCanvasUIController.instance.CartoonMenuMoveOut);
            Engine.RunFrame();
            Assert.Equal(new[] { "Welcome", "News" }, titles());

            // A board built in the test whose click goes out through Application.OpenURL, checked
            // by the line that call writes to the log.
            Menu.ShowBoard(new BoardEntry { type = BoardType.Image, linkType = BoardLinkType.OpenUrl, title = "Site", link = "https://news.example/jumpball", publishTime = "t" });
            Object.FindObjectsOfType<BoardPopup>().Last().ImgBtDidClicked();
            Assert.Contains("[Application.OpenURL] https://news.example/jumpball", log.ToString());

            ToMenu(secondRun: true);
            // A second start shows only the every-start-up notice; the once-only Welcome stays
            // closed.
            Assert.Equal(new[] { "News" }, titles());
            // GetTimeStampHours counts hours, so subtracting 24 marks the daily notice as last
            // shown a day earlier, and the next start shows it again.
            PlayerPrefs.SetInt("board2018-06-02T00:00:00Z", BoardDao.GetTimeStampHours() - 24);   // shown a day ago
            PlayerPrefs.Save();
            ToMenu(secondRun: true);
            Assert.Equal(new[] { "New tiles", "News" }, titles());
        }

        [Fact]
        public void ItemPicker_ListsTheOwnedFirst_PicksOne_AndBuysOneWithCoins()
        {
            ToMenu();
            CloseNotices();
            // Buying 2002 with gems gives the picker an owned item besides the default one, so the
            // ordering below can be checked.
            UserManager.Instance.BuyItem("2002", 1, null, UserManager.BuyMethod.gems);
            Until(() => UserDao.Instance.getItemCount("2002") == 1, "the gem ink");
            UseUp("2001");
            OpenPicker();
            // Ordered by index: the default and the owned 2002 come first, then the used-up 2001
            // and the unowned ones.
            Assert.Equal(new[] { "2000", "2002", "2001", "2003", "2004" },
                Object.FindObjectsOfType<ItemController>().OrderBy(i => i.index).Select(i => i.itemId).ToArray());

            // The bracket selects the ItemController instance whose itemId field equals 2002.
            TestHost.Tap("call ItemController[itemId=2002].DidBeClicked");
            Assert.Equal("2002", Picker.GetSaveSelectedItemId());
            Assert.Equal("2", Menu.modelController.color);
            Assert.Equal(I18N.instance.getValue("^ITEM_2002"), Picker.currentColorName.text);

            // With none of 2001 left, the click opens the purchase popup rather than selecting;
            // buying it costs 20 coins, taking 300 to 280 both on the server and on the label.
            TestHost.Tap("call ItemController[itemId=2001].DidBeClicked");    // none left: the purchase popup
            TestHost.Tap("call PurchaseSyrupPopup.PurchaseSyrup");
            Until(() => UserDao.Instance.getItemCount("2001") == 1, "the purchase");
            Assert.Equal(280, ServerMoney);
            Assert.Equal("280", Menu.mCoinText.text);
            Assert.Equal("2001", Picker.GetSaveSelectedItemId());
            Assert.Equal("1", Tile("2001").ItemCountUI.text);
        }

        [Fact]
        public void ItemPicker_FailedPurchaseAndTooFewCoins_ShowTheirAlerts()
        {
            ToMenu();
            CloseNotices();
            UseUp("2001");
            OpenPicker();
            // The items path carries the user's id, so only this user's item purchases fail; the
            // money stays at 300 and the item count at 0.
            StandInServer.FailPaths.Add("/users/" + UserDao.Instance.UserId + "/items");
            TestHost.Tap("call ItemController[itemId=2001].DidBeClicked");
            TestHost.Tap("call PurchaseSyrupPopup.PurchaseSyrup");
            Until(() => Alert("^MSG_NET_ERR"), "the network alert");
            Assert.Equal(0, UserDao.Instance.getItemCount("2001"));
            Assert.Equal(300, ServerMoney);
            TestHost.Tap("call AlertTitlePopup.Confirm");

            // Clearing the list lets the fireworks purchase below reach the server.
            StandInServer.FailPaths.Clear();
            UserManager.Instance.BuyItem("1401", 3);              // 3 × 100 coins of fireworks in the store
            // Zero coins is below 2001's 20-coin price, so the next purchase stops at the
            // not-enough-money alert without waiting for any request.
            Until(() => UserDao.Instance.MoneyInt == 0, "the coins spent");
            TestHost.Tap("call ItemController[itemId=2001].DidBeClicked");
            TestHost.Tap("call PurchaseSyrupPopup.PurchaseSyrup");
            Assert.True(Alert("^POPS_NOT_MONEY"));
            Engine.RunFor(1);
            // After a second the count is still 0, so no purchase completes later.
            Assert.Equal(0, UserDao.Instance.getItemCount("2001"));
        }

        [Fact]
        public void AIDifficulty_ShowsTheLevelsTheWinsUnlocked()
        {
            ToMenu();
            CloseNotices();
            TestHost.Tap("tap vsBotBtn");
            var panel = Find<SelectedDifficultyUIController>();
            // Reads each level button's interactable flag on every call, in the order level 1 to
            // level 4.
            Func<bool[]> open = () => new[] { panel.buttonLv1, panel.buttonLv2, panel.buttonLv3, panel.buttonLv4 }.Select(b => b.interactable).ToArray();
            Assert.Equal(new[] { true, false, false, false }, open());
            // Tapping a button that cannot be interacted with makes TestHost.Tap throw.
            Assert.Throws<Exception>(() => TestHost.Tap("tap buttonLv2"));

            var manager = SelectedDifficultyManager.Instance;
            // DifficultyEntryList[1] is the level-2 entry; with need = 3, two wins keep only level
            // 1 open and the third opens level 2.
            int need = manager.GetUnlockNeedCounts(manager.DifficultyEntryList[1]);
            for (int i = 0; i < need - 1; i++) manager.AddGameCount(1);   // wins against level-1 bots, as the game-over popup counts them
            // vsBotBtn is tapped again so the panel refreshes its buttons from the new win count.
            TestHost.Tap("tap vsBotBtn");
            Assert.Equal(new[] { true, false, false, false }, open());
            manager.AddGameCount(1);
            TestHost.Tap("tap vsBotBtn");
            Assert.Equal(new[] { true, true, false, false }, open());
        }

        [Fact]
        public void BeginnerGuide_HandFollowsTheStepsOfPhaseTwo()
        {
            ToMenu();
            CloseNotices();
            // The hand's second step points at the item at index 2, so a third owned item must
            // exist before the guide is pushed on.
            UserManager.Instance.BuyItem("2002", 1, null, UserManager.BuyMethod.gems);   // the third tile is owned
            Until(() => UserDao.Instance.getItemCount("2002") == 1, "the gem ink");
            // Two pushes move the beginner guide into phase two.
            TestHost.Tap("call UserManager.PushBeginnersToNextPhase");
            TestHost.Tap("call UserManager.PushBeginnersToNextPhase");
            var guide = Menu.mCanvasBeginnersGuide;
            var hand = guide.lefthand.transform;
            // Waits half a second for the hand to move, then checks that the hand is shown and
            // that the target has been placed under the guide's container; dx is the step's extra
            // horizontal offset.
            Action<Transform, float> pointsAt = (target, dx) =>
            {
                Engine.RunFor(0.5f);
                Assert.True(hand.gameObject.activeInHierarchy);
                Assert.Same(guide.container.transform, target.parent);
                Assert.Equal(target.position.x - 40 + dx, hand.position.x, 3);   // half the hand's width left of it, per step
            };

            TestHost.Tap("tap vsBotBtn");
            pointsAt(Find<SelectedDifficultyUIController>().buttonLv1.transform, 0);        // step 8
            TestHost.Tap("call CanvasUseItemController.SwitchUI 1");
            var third = Object.FindObjectsOfType<ItemController>().First(i => i.index == 2);
            pointsAt(third.transform, 30);                                                 // step 2
            TestHost.Tap("tap CartoonMenu/Canvas_BeginnersGuide/container/" + third.name);
            // Tapping the highlighted copy hides the guide overlay; the real item click that
            // follows moves the hand on to the play button.
            Assert.False(guide.gameObject.activeSelf);
            TestHost.Tap("call ItemController[index=2].DidBeClicked");
            pointsAt(Picker.PlayBt.transform, 0);                                         // step 3
        }

        [Fact]
        public void Settings_SoundAndMusic_Language_Region()
        {
            ToMenu();
            CloseNotices();
            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            TestHost.Tap("call SettingPopup.soundToggle");
            TestHost.Tap("call SettingPopup.musicToggle");
            var bgm = AudioManager.instance.GetComponents<AudioSource>()[0];
            // The default of 1 in these reads means that 0 can only come from the toggles having
            // written the key.
            Assert.Equal(0, PlayerPrefs.GetInt(SettingPopup.PREFS_SOUND_KEY, 1));
            Assert.Equal(0, PlayerPrefs.GetInt(SettingPopup.PREFS_BGM_KEY, 1));
            Assert.False(AudioManager.instance.GetPlaySound());
            Assert.False(bgm.isPlaying);
            Assert.Equal("Sound: off", Find<SettingPopup>().SoundT.GetComponentInChildren<Text>().text);

            TestHost.Tap("call SettingPopup.onLangClick");
            // Exactly these three languages are offered; sorting makes the check independent of
            // scroll order.
            Assert.Equal(new[] { LanguageCode.EN, LanguageCode.SC, LanguageCode.TC },
                Object.FindObjectsOfType<ScrollLangIndexCallback>().Select(c => c.mLangCode).OrderBy(c => c).ToArray());
            var label = Menu.transform.Find("Canvas/Main/StoreBtn/Text").GetComponent<Text>();
            string english = label.text;
            // Picking SC closes the language popup and relabels the menu at once, with the text
            // taken from I18N.
            TestHost.Tap("call ScrollLangIndexCallback[mLangCode=SC].OnLangClick");
            Assert.Null(Find<LanguagePopup>());
            Assert.NotEqual(english, label.text);
            Assert.Equal(I18N.instance.getValue("^STORE_SKIN"), label.text);
            Assert.Equal("SC", PlayerPrefs.GetString("LANGUAGE_CODE"));

            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            TestHost.Tap("call SettingPopup.onOpenRegionPopup");
            // Region state 4 is saved to prefs and shown as "Europe" on the settings button when
            // the popup reopens.
            TestHost.Tap("call RegionPopup.SwitchState 4");
            Assert.Equal(4, PlayerPrefs.GetInt("SERVER_SELECTION_STATE"));
            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            Assert.Equal("Europe", Find<ServerStateBtnController>().btnText.text);

            // The second boot reads the saved sound, music and language settings back.
            ToMenu(secondRun: true);                                    // kept for the next start
            Assert.False(AudioManager.instance.GetPlaySound());
            Assert.False(AudioManager.instance.GetComponents<AudioSource>()[0].isPlaying);
            Assert.Equal(LanguageCode.SC, I18N.instance.gameLang);
        }

        [Fact]
        public void Settings_GuideVideos_FeedbackMail_RestorePurchases()
        {
            ToMenu();
            CloseNotices();
            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            TestHost.Tap("call SettingPopup.onOpenVideoGuidePopup");
            // Opening the video guide replaces the settings popup, and within a second the first
            // video file is named in the log.
            Assert.Null(Find<SettingPopup>());
            Assert.NotNull(Find<GuideVideoPopup>());
            Engine.RunFor(1);
            Assert.Contains("guide_video_1.mp4", log.ToString());

            TestHost.Tap("call PopupsManager.OpenSettingPopup");
            TestHost.Tap("call SettingPopup.onSendMailFeedBack");
            Assert.Contains("[Application.OpenURL] mailto:", log.ToString());
            // The feedback mail link carries the user's id, percent-encoded.
            Assert.Contains("ID%3A%20" + UserDao.Instance.UserId, log.ToString());

            TestHost.Tap("call SettingPopup.restoreInPurchase");
            Engine.RunFor(1);
            // With nothing bought, the restore ends, clears the restoring flag and sets neither
            // the ad-removal nor the subscription flag.
            Assert.Contains("nothing to restore", log.ToString());
            Assert.False(CartoonMenuController.isRestoring);
            Assert.False(UserDao.Instance.RemovedADS || UserDao.Instance.Subscribed);
        }

        [Fact]
        public void Rate_AskedAfterAGoodGameOnceTheGuideIsDone_ThenNotDuringTheCooldown()
        {
            // A good result followed by the chest panel's refresh, which is where the rate
            // condition is checked.
            Action goodGameBackInMenu = () =>
            {
                UserManager.Instance.updateRateConditionForGameResult(1, 10);   // a win with 10 kills
                TestHost.Tap("call OpenTreasureController.UpdateCrownUI");      // the chest panel checks on its refresh
                Engine.RunFor(1.5f);
            };
            ToMenu();
            CloseNotices();
            goodGameBackInMenu();
            Assert.Null(Find<AlertBtnTxtPopup>());                               // still in the beginner guide
            // Completing and then re-initialising the phase takes the player out of the beginner
            // guide, so the rate prompt can appear.
            TestHost.Tap("call UserManager.completePhase");
            TestHost.Tap("call UserManager.initPhase");
            goodGameBackInMenu();
            Assert.NotNull(Find<AlertBtnTxtPopup>());
            TestHost.Tap("call AlertBtnTxtPopup.Confirm");
            Assert.Contains("[RateBox stand-in] prompt", log.ToString());
            // The saved flag is what keeps the prompt away on the next start below.
            Assert.Equal(1, PlayerPrefs.GetInt("HAVE_RATED_BEFORE"));

            ToMenu(secondRun: true);
            CloseNotices();
            goodGameBackInMenu();
            Assert.Null(Find<AlertBtnTxtPopup>());
        }

        [Fact]
        public void FreeGift_PlaysTheRewardAdAndCountsIt_WithoutAGift()
        {
            ToMenu();
            CloseNotices();
            var gift = Find<DayTaskController>();
            // The free gift button is hidden; calling requireFreeGift directly still plays the
            // reward ad and counts the play in prefs, but the coins stay at 300.
            Assert.False(gift.mFreeGiftBtn.gameObject.activeSelf);
            TestHost.Tap("call DayTaskController.requireFreeGift");
            Engine.RunFor(1);
            Assert.Contains("reward given game_free_main", log.ToString());
            Assert.Equal(1, PlayerPrefs.GetInt(ADSABController.GAME_FREE_MAIN_AD_PLAY_TIME));
            Assert.Equal(300, UserDao.Instance.MoneyInt);
            Assert.False(gift.mFreeGiftBtn.gameObject.activeSelf);
        }

        [Fact]
        public void VsBots_LeavesTheMenuForAnOfflineMatch()
        {
            ToMenu();
            CloseNotices();
            TestHost.Tap("tap vsBotBtn");
            TestHost.Tap("tap buttonLv1");
            // Choosing level 1 sets the bot-creation flag, turns on offline mode in the connection
            // state machine and plays the scene-switch animation; the match is reached once the
            // Arvin scene has a GameController, within 30 s.
            Assert.True(CartoonMenuController.sCreateAI);
            Assert.True(NetworkManager.Instance.fsmConnect.FsmVariables.GetFsmBool("OfflineMode").Value);
            Assert.True(CartoonMenuCanvasUIController.instance.DidPlaySwithSenceAnimation);
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "Arvin" && GameController.Instance != null, 30, "the match");
        }
    }
}
