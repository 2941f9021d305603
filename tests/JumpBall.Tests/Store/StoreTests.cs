/*
 * Drives the store, chest and crown flows end to end through TestHost, by tapping hierarchy paths
 * or calling handlers by name, and then checks the UI, PlayerPrefs and the economy record kept by
 * StandInServer. Each fact begins with ToMenu, which boots the game and gets past the region
 * popup. If a record edit is passed, ToMenu writes the edited server state to disk and boots a
 * second time so the client pulls it, and only then sets the guide phase. Shared helpers read
 * balances straight from the server record (Econ, Money, Gems), find store cells by an entry's
 * index within its tab (At, Cell), and step through an opened chest card by card (RevealAll).
 * Dispose stops the host after each fact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using LitJson;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Store
{
    /// <summary>The store and the chests, from the menu by a player's taps, against the game-server stand-in.</summary>
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each fact and disposes it afterwards, so the host is
        /// stopped after every test and the next ToMenu boots from scratch.
        /// </summary>
        public void Dispose() => TestHost.Stop();

        internal static StoreSkinController Shop => StoreSkinController.Instance;
        internal static OpenTreasureController Chests => CartoonMenuController.instance.Crown.GetComponent<OpenTreasureController>();
        /// <summary>
        /// Econ reads the server-side record, not the client's copy, so Money and Gems show what
        /// the server holds. Tests compare them with Shop's texts or UserDao to prove the client
        /// caught up.
        /// </summary>
        internal static JsonData Econ => StandInServer.Record["user_economic_info"];
        internal static int Money => Econ["money"].ValueAsInt();
        internal static int Gems => Econ["gems"].ValueAsInt();
        /// <summary>
        /// Scans the named array in the record for an exact string id, so "1" does not match "10".
        /// An empty list gives false.
        /// </summary>
        static bool Owns(string list, string id) => Econ[list].ValueAsArray().Any(x => x.ValueAsString() == id);
        internal static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        internal static string Say(string key) => Honeti.I18N.instance.getValue(key);
        /// <summary>
        /// Handlers are reached with a "call Type.Method arg" string, while path taps use the "tap
        /// " prefix directly.
        /// </summary>
        internal static void Call(string what) => TestHost.Tap("call " + what);
        /// <summary>The newest alert's text.</summary>
        internal static string Alert => Object.FindObjectsOfType<AlertTitlePopup>().Select(a => a.Title.GetComponent<Text>().text).LastOrDefault();

        /// <summary>
        /// Waits until either the region popup or a ready menu appears. When the popup shows, it is
        /// dismissed with state 1, and then the wait continues for the menu itself.
        /// </summary>
        static void InMenu()
        {
            // An existing instance is not enough: the menu counts as ready only once its
            // isFirstUpdateCalled flag is set. Otherwise taps could reach it before it has set
            // itself up.
            Func<bool> menu = () => CartoonMenuController.instance != null && CartoonMenuController.instance.isFirstUpdateCalled;
            TestHost.RunUntil(() => Find<RegionPopup>() != null || menu(), 60, "the region popup");
            // The popup does not show on every boot, so the tap is conditional and the second wait
            // covers both paths.
            if (Find<RegionPopup>() != null) Call("RegionPopup.SwitchState 1");
            TestHost.RunUntil(menu, 120, "the menu");
        }

        /// <summary>A player in the menu at that guide phase (3: done); `record` first changes the server's record, which a second start pulls.</summary>
        internal static void ToMenu(Action<JsonData> record = null, int phase = 3)
        {
            TestHost.Boot();
            InMenu();
            if (record != null)
            {
                // The callback edits user_economic_info in place in the server's live record.
                record(Econ);
                // Saves the whole server state, not only the record, to server/record.json under
                // DataPath, so the second boot loads the edited economy.
                File.WriteAllText(Path.Combine(TestHost.DataPath, "server", "record.json"), StandInServer.State.ToJson());
                // After the second boot the scene starts again, so InMenu has to wait for the
                // region popup and the menu once more.
                TestHost.Boot(secondRun: true);
                InMenu();
            }
            // The phase is set after every boot, and initPhase makes UserManager reread it. With
            // the default 3 the guide is over, while 1 takes the newbie-chest path.
            PlayerPrefs.SetInt("BeginnersGuidePhase", phase);
            UserManager.Instance.initPhase();
        }

        /// <summary>An entry's index in its tab (the ids of the tabs differ).</summary>
        internal static int At(string id) => new[] { Shop.mSkinEntries.Cast<BaseEntry>(), Shop.mTileEntries, Shop.mSyrunEntries, Shop.mCrownEntries }
            .Select(l => l.ToList().FindIndex(e => e.Id == id)).First(i => i >= 0);

        /// <summary>The cell showing that entry.</summary>
        internal static T Cell<T>(string id) where T : Component
        {
            // Picks the tab's scroll rect from where T sits in the callback list: skin 0, tile 1,
            // syrup 2, crown 3, the same order as tabScrollRects.
            var list = Shop.tabScrollRects[Array.IndexOf(new[] { typeof(ScrollSkinItemIndexCallback), typeof(ScrollTileItemIndexCallback), typeof(ScrollSyrupItemIndexCallback), typeof(ScrollCrownItemIndexCallback) }, typeof(T))];
            // Cells are named after their entry's index, so the entry at index 2 is the child
            // named "2". Single throws if that cell is missing or appears twice.
            return list.content.GetComponentsInChildren<T>().Single(c => c.name == At(id).ToString());
        }

        /// <summary>Three crowns of that kind, as three match results give them.</summary>
        static void Crowns(CrownType kind)
        {
            // Adds three crowns of one kind, each with zero values and the default mode, straight
            // into the manager without playing a match.
            for (int i = 0; i < 3; i++) CrownAndTreasureManager.Instance.AddCrown(new CrownEntry(kind, 0, CrownMode.defualt, 0));
        }

        /// <summary>Taps the open chest until it closes: each card's text as revealed (a duplicate's once turned into coins).</summary>
        static List<string> RevealAll()
        {
            var texts = new List<string>();
            CardController last = null;
            // Waits for the first card before the loop, because the loop treats a missing
            // TreasureController as the chest being closed.
            TestHost.RunUntil(() => Find<CardController>() != null, 5, "the first card");
            while (true)
            {
                // Runs 1.2 s of engine time before each look, so the previous tap's reveal
                // animation has settled.
                Engine.RunFor(1.2f);
                // Once no TreasureController can be found, the chest has closed and the collected
                // texts are returned.
                if (Find<TreasureController>() == null) return texts;
                // Only cards whose name text is visible (alpha above 0) count as shown.
                var shown = Object.FindObjectsOfType<CardController>().Where(c => c.Name.color.a > 0).ToArray();
                // A text is recorded only when exactly one card is visible and it is not the card
                // recorded last, so a card that stays on screen across several taps is listed
                // once.
                if (shown.Length == 1 && shown[0] != last) texts.Add((last = shown[0]).Name.text);
                // Each tap moves the chest to its next card.
                Call("TreasureController.MyOnMouseDown");
            }
        }

        /// <summary>
        /// Waits up to 5 for the success popup, which each bought item shows once the server call
        /// returns.
        /// </summary>
        static void Bought() => TestHost.RunUntil(() => Find<BuySuccessPopup>() != null, 5, "the buy-success popup");

        // The menu's store button, then each tab: title, balances, and cells from the config and the record.
        [Fact]
        public void OpenStore_EachTabShowsBalancesAndCells()
        {
            ToMenu(econ =>
            {
                // The rental ends 2 days and 3 hours from now, so the tile cell's countdown starts
                // "2 Days 03…", which the StartsWith check at the end matches.
                econ["rentals"]["3001"] = DateTime.UtcNow.AddDays(2).AddHours(3).ToString("o");
                // One ad view already counted for skin 3.
                econ["skin_ad_views"]["3"] = 1;
            });
            Call("CartoonMenuController.openStore 0");
            // Sorting order 3 is the store shown, while onBack puts it at -3, as the equip test
            // checks.
            Assert.Equal(3, Shop.GetComponent<Canvas>().sortingOrder);
            Assert.Equal(new[] { Money.ToString(), Gems.ToString() }, new[] { Shop.mCoinText.text, Shop.mGmsText.text });
            string[] titles = { "^STORE_SKIN", "^STORE_TILE", "^STORE_COLOR", "^STORE_CROWN" };
            for (int tab = 0; tab < 4; tab++)
            {
                // Tabs are switched by index, and the 0.5 s that follows lets the slide finish
                // before positions are read.
                Call("Store.StoreSkinController.onSwitchTab " + tab);
                Engine.RunFor(0.5f);
                Assert.Equal(Say(titles[tab]), Shop.mTitleText.text);
                // Exactly one scroll rect sits at x 0, so only one tab is in view, and the next
                // line checks it is the selected one.
                Assert.Equal(new[] { 0f }, Shop.tabScrollRects.Select(r => r.transform.localPosition.x).Where(x => x == 0));
                Assert.Equal(0f, Shop.tabScrollRects[tab].transform.localPosition.x);
            }
            // Every skin cell shows its config name, in the config's order.
            Assert.Equal(SkinDao.Instance.SkinEntries.Select(s => s.Name), Shop.mSkinEntries.Select(e => Cell<ScrollSkinItemIndexCallback>(e.Id).mSkinName.text));
            Assert.True(Cell<ScrollSkinItemIndexCallback>("0").mMyOwnedImage.gameObject.activeSelf);   // the default skin
            Assert.Equal("300", Cell<ScrollSkinItemIndexCallback>("1").mPrice.text);
            Assert.Equal("2", Cell<ScrollSkinItemIndexCallback>("3").mAdPrice.text);                  // 3 ads needed, 1 watched
            Assert.StartsWith("2 Days 0", Cell<ScrollTileItemIndexCallback>("3001").mExpireText.text);
            // The syrup cell's owned count must match what UserDao reports for item 1301.
            Assert.Equal(UserDao.Instance.getItemCount("1301").ToString(), Cell<ScrollSyrupItemIndexCallback>("1301").mOwnedNum.text);
            Assert.Equal("$0.99", Cell<ScrollCrownItemIndexCallback>("1201").mIAPPrice.text);
            Assert.Equal("500", Cell<ScrollCrownItemIndexCallback>("1204").mGemsText.text);
        }

        // A skin for coins, a tile and an item for gems: purchase popup, server call, buy-success popup, balances down,
        // worn. Then too few coins or gems: the popup's own check answers, or the server refuses and the code says so.
        [Fact]
        public void Buy_SkinWithCoins_TileAndItemWithGems_TooFewShowsTheCodesAnswer()
        {
            ToMenu();
            Call("CartoonMenuController.openStore 0");
            // onPurchase takes the entry's index in its tab, not its id, which is why At is used.
            Call("Store.StoreSkinController.onPurchase " + At("1"));
            Assert.Equal(new[] { Say("^SKIN_1"), "300" }, new[] { Find<PurchasePopup>().mSkinNameText.text, Find<PurchasePopup>().mCoinsText.text });
            Call("PurchasePopup.PurchaseSkin");
            Bought();
            Assert.True(Owns("skins", "1") && Find<PurchasePopup>() == null);
            // The player starts with exactly the 300 coins skin 1 costs, so both the server and
            // the header drop to 0.
            Assert.Equal(new[] { 0, 0 }, new[] { Money, int.Parse(Shop.mCoinText.text) });
            // Buying a skin also equips it and saves the choice.
            Assert.Equal("1", PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY));
            Call("Store.StoreSkinController.onPurchaseTile " + At("3002"));
            Call("PurchaseTilePopup.PurchaseTile");
            Bought();
            Assert.True(Owns("tiles", "3002"));
            Assert.Equal("3002", PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_TILE_KEY));
            int had = UserDao.Instance.getItemCount("2002");
            Call("Store.StoreSkinController.onPurchaseSyrug " + At("2002"));
            Call("PurchaseSyrupPopup.PurchaseSyrup");
            Bought();
            Assert.Equal(had + 1, Econ["items"]["2002"].ValueAsInt());
            // From the 20 gems the crown-tab test shows at the start, the tile and the item
            // together cost 12, leaving 8 on the server and in the header.
            Assert.Equal(new[] { 8, 8 }, new[] { Gems, int.Parse(Shop.mGmsText.text) });

            // With 0 coins, the popup refuses the 200-coin tile itself and shows the alert with no
            // server call.
            Call("Store.StoreSkinController.onPurchaseTile " + At("3001"));   // 200 coins
            Call("PurchaseTilePopup.PurchaseTile");
            Assert.Equal(Say("^POPS_NOT_MONEY"), Alert);
            Call("Store.StoreSkinController.onPurchase " + At("5"));          // 60 gems: only coins are checked before the call
            Call("PurchasePopup.PurchaseSkin");
            // The 60-gem skin passes the popup's coin-only check and reaches the server, so the
            // refusal arrives later and has to be waited for.
            TestHost.RunUntil(() => Alert == Say("^MSG_NET_ERR"), 5, "the server's refusal");
            Call("Store.StoreSkinController.onGemPurchaseCrown " + At("1104"));   // 80 gems
            Call("PurchaseCrownPopup.PurchaseSkin");
            Assert.Equal(Say("^POPS_NOT_GEMS"), Alert);
            // None of the three refused attempts changed a balance or granted anything.
            Assert.Equal(new[] { 0, 8 }, new[] { Money, Gems });
            Assert.False(Owns("skins", "5") || Owns("tiles", "3001"));
        }

        // A skin that takes 3 ads: the ads stand-in reports each watched, the server counts, the third unlocks and wears it.
        [Fact]
        public void UnlockSkin_ByRewardAds()
        {
            ToMenu();
            Call("CartoonMenuController.openStore 0");
            for (int n = 1; n <= 3; n++)
            {
                // The ad button is tapped by its hierarchy path, and the cell's name is the skin's
                // index in its tab.
                TestHost.Tap("tap CartoonMenu/Canvas_Skin_Store/Skins/Content/" + At("3") + "/mBtnAd");
                // Waits until the server's count for skin 3 equals this round's number, for
                // example 2 after the second tap.
                TestHost.RunUntil(() => Econ["skin_ad_views"]["3"]?.ValueAsInt() == n, 5, "the ad counted");
                // Two frames let the cell redraw from the updated record.
                Engine.RunFrames(2);
                // After n views the cell shows 3 − n, for example "1" after the second. After the
                // third the skin is owned, so there is no ad price left to check.
                if (n < 3) Assert.Equal((3 - n).ToString(), Cell<ScrollSkinItemIndexCallback>("3").mAdPrice.text);
            }
            Assert.True(Owns("skins", "3"));
            Assert.NotNull(Find<BuySuccessPopup>());
            Assert.Equal("3", PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY));
            Assert.True(Cell<ScrollSkinItemIndexCallback>("3").mMyOwnedImage.gameObject.activeSelf);
        }

        // Owned skin and tile cells: worn (saved), and the menu's preview shows them.
        [Fact]
        public void Equip_SkinAndTile_MenuPreviewFollows()
        {
            ToMenu(econ => { econ["skins"].Add("2"); econ["tiles"].Add("3001"); econ["skins"].Add("3001"); });
            Call("CartoonMenuController.openStore 0");
            TestHost.Tap("tap CartoonMenu/Canvas_Skin_Store/Skins/Content/" + At("2") + "/mSkinSwitch");
            Assert.Equal("2", PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY));
            // Equipping a skin updates the menu's ball preview at once.
            Assert.Equal("2", CartoonMenuController.instance.modelController.ball);
            Assert.True(Shop.mSkinEntries[At("2")].Cur);
            TestHost.Tap("tap CartoonMenu/Canvas_Skin_Store/Tiles/Content/" + At("3001") + "/mSkinSwitch");
            Assert.Equal("3001", PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_TILE_KEY));
            // The tile preview is checked only after leaving the store, once the 1 s close has
            // finished and the sorting order is back to -3.
            Call("Store.StoreSkinController.onBack");
            Engine.RunFor(1f);
            Assert.Equal(-3, Shop.GetComponent<Canvas>().sortingOrder);
            Assert.Equal("3001", CartoonMenuController.instance.modelController.tile);
        }

        // The gems pack: unpaid, it fails and says so; marked paid, the receipt goes to the server and the gems come. Restore finds nothing.
        [Fact]
        public void RealMoneyPack_UnpaidFails_PaidAddsGems_RestoreFindsNothing()
        {
            ToMenu();
            Call("CartoonMenuController.openStore 3");
            string button = "tap CartoonMenu/Canvas_Skin_Store/Crowns/Content/" + At("1201") + "/mIAPButton";
            // The product is not yet marked paid, so the purchase fails with the network alert.
            // Gems stay at 20 and no loading popup is left behind.
            TestHost.Tap(button);
            Assert.Equal(Say("^MSG_NET_ERR"), Alert);
            Assert.Equal(new[] { 20, 20 }, new[] { Gems, int.Parse(Shop.mGmsText.text) });
            Assert.Null(Find<LoadingPopup>());
            // Marks the 60-gem product as paid in StandInStore, so the second tap's purchase
            // succeeds.
            StandInStore.MarkPaid("com.jumpball.gems60");
            TestHost.Tap(button);
            // 20 + 60 = 80, both on the server and in the header.
            TestHost.RunUntil(() => Gems == 80 && Shop.mGmsText.text == "80", 5, "the gems");
            // Only one transaction is recorded, so the failed first attempt wrote none.
            Assert.Single(StandInServer.Record["transactions"].ValueAsArray());
            Call("PopupsManager.OpenSettingPopup");
            // Restore reports success but grants nothing again, so gems stay at 80.
            Call("SettingPopup.restoreInPurchase");
            Assert.Equal(Say("^RESTORE_SUCCESS"), Alert);
            Assert.Equal(80, Gems);
        }

        // Gems for coins, then coins for a pack of props, from the crown tab.
        [Fact]
        public void GemsForCoins_CoinsForProps()
        {
            ToMenu();
            Call("CartoonMenuController.openStore 3");
            // Pack 1204 trades gems for coins: 10 gems go (20 → 10) and the 500 coins its cell
            // shows are added (300 → 800).
            Call("Store.StoreSkinController.onPurchaseCoins " + At("1204"));
            Call("PurchaseCrownPopup.PurchaseSkin");
            TestHost.RunUntil(() => Money == 800 && Shop.mCoinText.text == "800", 5, "the coins");
            Assert.Equal(10, Gems);
            // The menu's own coin text is refreshed as well as the store's.
            Assert.Equal("800", CartoonMenuController.instance.mCoinText.text);
            int had = UserDao.Instance.getItemCount("1301");
            // The prop pack costs 100 coins (800 → 700) and adds 5 of item 1301, the count the
            // success popup shows.
            Call("Store.StoreSkinController.onPurchaseGameProp " + At("1401"));
            Call("PurchaseCrownPopup.PurchaseSkin");
            Bought();
            Assert.Equal("5", Find<BuySuccessPopup>().description.text);
            Assert.Equal(700, Money);
            Assert.Equal(had + 5, Econ["items"]["1301"].ValueAsInt());
        }

        // A match's rank earns a crown: 1-3 gold, 4-8 silver, else bronze; offline, AI difficulty 1 always bronze and 2 one
        // lower; at most three kept, a better one replacing the first worse. Back in the menu they fly into the panel's slots.
        [Fact]
        public void EarnCrowns_FromMatchRanks()
        {
            ToMenu();
            // Difficulty 3 is set so the real match's crown follows the plain rank rule.
            DebugConfigController.AIDifficultyLevel = 3;
            Call("CartoonMenuController.VsBotBtnDidClicked");
            Call("CanvasUseItemController.PlayDidClicked");
            TestHost.RunUntil(() => Find<NewGameOverPopup>() != null, 300, "the results");
            var results = Find<NewGameOverPopup>();
            // The rank is private, so it is read by reflection to predict the first crown.
            int rank = (int)typeof(NewGameOverPopup).GetField("mRank", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(results);
            Assert.Equal(rank <= 3 ? CrownType.Gold : rank <= 8 ? CrownType.Silver : CrownType.Bronze, CrownAndTreasureManager.Instance.mCrowns.Single().mType);
            // Holds the FSM's OfflineMode variable so Crown can switch the mode for each case.
            var offline = NetworkManager.Instance.fsmConnect.FsmVariables.GetFsmBool("OfflineMode");
            // The popup's own back action is reused, so reopening it behaves like a real result.
            var back = (Action<int>)typeof(NewGameOverPopup).GetField("mBackAction", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(results);
            // Reopens the same results popup with a chosen rank and reads the newest crown, so no
            // further match has to be played.
            CrownType Crown(int r, int difficulty, bool isOffline)
            {
                DebugConfigController.AIDifficultyLevel = difficulty;
                offline.Value = isOffline;
                results.OpenWithData(r, 10, 10, null, back, null);
                return CrownAndTreasureManager.Instance.mCrowns.Last().mType;
            }
            // For example, rank 1 at difficulty 2 gives silver instead of gold, and rank 2 at
            // difficulty 1 gives bronze offline but gold online.
            foreach (var (r, difficulty, isOffline, kind) in new[] { (3, 4, true, CrownType.Gold), (4, 3, true, CrownType.Silver), (8, 3, true, CrownType.Silver),
                (9, 3, true, CrownType.Bronze), (1, 2, true, CrownType.Silver), (5, 2, true, CrownType.Bronze), (2, 1, true, CrownType.Bronze), (2, 1, false, CrownType.Gold) })
            {
                // Crowns are cleared for each case, so Last in Crown is always this case's crown.
                CrownAndTreasureManager.Instance.ClearCrowns();
                Assert.Equal(kind, Crown(r, difficulty, isOffline));
            }
            CrownAndTreasureManager.Instance.ClearCrowns();
            // Ranks 9 and 9 give two bronze crowns and 5 adds a silver. The gold from rank 1 takes
            // the place of a bronze, and the last bronze is dropped because no kept crown is
            // worse, which leaves bronze, silver, gold.
            foreach (int r in new[] { 9, 9, 5, 1, 12 }) Crown(r, 3, true);
            Assert.Equal(new[] { CrownType.Bronze, CrownType.Silver, CrownType.Gold }, CrownAndTreasureManager.Instance.mCrowns.Select(c => c.mType));

            Call("NewGameOverPopup.onBack");
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu" && CartoonMenuController.instance.isFirstUpdateCalled, 10, "the menu");
            // The crowns arrive in the menu together with a success popup, and before any has
            // landed the first slot is still empty.
            TestHost.RunUntil(() => Find<BuySuccessPopup>() != null, 2, "the crowns' flight");
            Assert.False(Chests.crown1.gameObject.activeSelf);
            for (int i = 0; i < 3; i++)
            {
                // Each close lets one crown fly into its slot, and the 1.5 s that follows covers
                // the flight.
                TestHost.Tap("tap " + Find<BuySuccessPopup>().closeButton1.name);
                Engine.RunFor(1.5f);
            }
            Assert.True(new[] { Chests.crown1, Chests.crown2, Chests.crown3 }.All(c => c.gameObject.activeSelf));
            Assert.DoesNotContain(CrownAndTreasureManager.Instance.mCrowns, c => c.needPlayAnimation);
            // All three crowns are saved in PlayerPrefs once their animations have played.
            Assert.Equal(3, PlayerPrefs.GetInt("mCrownsCount"));
        }

        // Three gold crowns, the panel's open button: the treasure reply, cards revealed one by one (owned skins and
        // tiles turned into coins), the cooldown set, the crowns gone.
        [Fact]
        public void OpenChest_WithThreeCrowns()
        {
            // Reads the skin config from the engine's Resources folder, so the record can be given
            // every skin and tile it lists.
            var config = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Engine.DataFolder, "Resources", "skinskill.json")));
            ToMenu(econ =>
            {
                // Owning every skin and tile makes any such card a duplicate, so it has to turn
                // into coins.
                foreach (var kind in new[] { "skins", "tiles" })
                    foreach (JsonData e in config[kind].ValueAsArray()) econ[kind].Add(e["id"].ValueAsString());
            });
            Crowns(CrownType.Gold);
            Assert.True(Chests.OpenBt.gameObject.activeSelf);
            int money = Money, gems = Gems;
            Call("OpenTreasureController.OpenDidClicked");
            TestHost.RunUntil(() => Find<CardController>() != null, 5, "the chest's reply");
            // The chest prefab it opens under shows it is the gold chest.
            Assert.Equal("golden(Clone)", Find<TreasureController>().transform.parent.name);
            // Opening the chest uses up the crowns at once.
            Assert.Empty(CrownAndTreasureManager.Instance.mCrowns);
            var cards = RevealAll();
            Assert.Equal(5, cards.Count);                                 // a gold chest: 3 cards, coins, gems
            // No collected text is a skin or tile name, so every duplicate showed up as its coin
            // value.
            Assert.DoesNotContain(cards, SkinDao.Instance.SkinEntries.Select(e => e.Name).Concat(SkinDao.Instance.TileEntries.Select(e => e.Name)).Contains);
            // The numeric cards add up to exactly the coins and gems gained on the server.
            Assert.Equal(Money - money + Gems - gems, cards.Where(c => c.All(char.IsDigit)).Sum(int.Parse));
            Assert.Equal(Money, UserDao.Instance.MoneyInt);
            // The cooldown is about 4 h (14400 s). The 100 s window allows for the time the reveal
            // took.
            Assert.InRange((CrownAndTreasureManager.Instance.CoolDown - DateTime.Now).TotalSeconds, 14300, 14400);
            Assert.StartsWith("03:59:", Chests.CdText.text);
            Assert.False(Chests.OpenBt.gameObject.activeSelf);
        }

        // A new player (guide phase 1) taps the chest: the newbie chest, once, and the guide moves on.
        [Fact]
        public void NewbieChest_OpensOnce_AndTheGuideMovesOn()
        {
            ToMenu(phase: 1);
            int money = Money;
            Call("OpenTreasureController.OpenDidClicked");
            TestHost.RunUntil(() => Find<CardController>() != null, 5, "the newbie chest");
            Assert.True(StandInServer.Record["newbie_done"].ValueAsBoolean());
            // Opening the newbie chest moves the guide from phase 1 to 2.
            Assert.Equal(2, UserManager.Instance.GetBeginnersCurrentPhase());
            Assert.Equal(new[] { Say("^SKIN_1"), Say("^ITEM_2001"), "100" }, RevealAll());
            Assert.Equal(money + 100, Money);
            // The newbie skin is granted as a time-limited rental, not owned for good.
            Assert.Equal(OwnedItemType.RentTimeLimit, UserDao.Instance.GetOwnedItemType("1"));
            Assert.True(CanvasBeginnerBlocker.instance.gameObject.activeSelf);   // the guide's next step
        }

        // A chest bought on the crown tab opens at once.
        [Fact]
        public void BuyChest_OpensIt()
        {
            ToMenu();
            Call("CartoonMenuController.openStore 3");
            Call("Store.StoreSkinController.onGemPurchaseCrown " + At("1102"));
            // The silver chest costs 20 gems.
            Assert.Equal("20", Find<PurchaseCrownPopup>().mPriceText.text);
            Call("PurchaseCrownPopup.PurchaseSkin");
            TestHost.RunUntil(() => Find<CardController>() != null, 5, "the silver chest");
            Assert.Equal("silver(Clone)", Find<TreasureController>().transform.parent.name);
            // Both the purchase popup and the loading popup are gone once the chest opens.
            Assert.True(Find<PurchaseCrownPopup>() == null && Find<LoadingPopup>() == null);
            RevealAll();
            // After the chest, the client's gem count and the header match the server's.
            Assert.Equal(new[] { Gems, Gems }, new[] { UserDao.Instance.Gems, int.Parse(Shop.mGmsText.text) });
        }

        // After a chest, the cooldown popup's ad: watched, the server takes 4800 s off, the panel counts from there.
        [Fact]
        public void ChestCooldown_ShortenedByRewardAd()
        {
            ToMenu();
            Crowns(CrownType.Bronze);
            Call("OpenTreasureController.OpenDidClicked");
            RevealAll();
            Assert.True(Chests.CDPop.gameObject.activeSelf);
            Assert.Equal("3", Chests.CDCount.text);                       // 4 h at 4800 s an ad
            DateTime before = CrownAndTreasureManager.Instance.CoolDown;
            Call("OpenTreasureController.ShowAd");
            TestHost.RunUntil(() => CrownAndTreasureManager.Instance.CoolDown < before, 5, "the shorter cooldown");
            // The third argument is 0 decimal places of precision, so the cooldown must drop by
            // 4800 s to the nearest second.
            Assert.Equal(4800, (before - CrownAndTreasureManager.Instance.CoolDown).TotalSeconds, 0);
            // The ad play is counted in PlayerPrefs.
            Assert.Equal(1, PlayerPrefs.GetInt(Ads.ADSABController.GAME_TREASURE_STORE_AD_PLAY_TIME));
            Assert.False(Chests.CDPop.gameObject.activeSelf);
            Engine.RunFor(1.1f);
            // 14400 − 4800 = 9600 s, which is 2 h 40 min, so 1.1 s later the countdown reads
            // 02:39:.
            Assert.StartsWith("02:39:", Chests.CdText.text);
        }

        // The panel's shop button: with no cooldown the crown tab; during one (ads allowed) the ad popup, and "wait" the shop.
        [Fact]
        public void ChestPanel_GoesToTheChestShop()
        {
            ToMenu();
            Call("OpenTreasureController.GoToSkinBtDidClicked");
            Engine.RunFor(0.5f);
            // With no cooldown the button opens the store straight on the crown tab.
            Assert.Equal(3, Shop.GetComponent<Canvas>().sortingOrder);
            Assert.Equal(Say("^STORE_CROWN"), Shop.mTitleText.text);
            Call("Store.StoreSkinController.onBack");
            Engine.RunFor(1f);
            // A cooldown one hour ahead makes the same button show the cooldown popup instead,
            // leaving the store hidden at -3.
            CrownAndTreasureManager.Instance.CoolDown = DateTime.Now.AddHours(1);
            Call("OpenTreasureController.GoToSkinBtDidClicked");
            Assert.True(Chests.CDPop.gameObject.activeSelf);
            Assert.Equal(-3, Shop.GetComponent<Canvas>().sortingOrder);
            // Choosing to wait opens the store anyway.
            Call("OpenTreasureController.WaitBtDidClicked");
            Assert.Equal(3, Shop.GetComponent<Canvas>().sortingOrder);
        }

        /// <summary>
        /// Builds a bare popup of type T. Each named public field gets its own Text GameObject set
        /// by reflection, so every name must be a public field, because GetField returns null for
        /// any other name and SetValue then throws.
        /// </summary>
        static T Popup<T>(params string[] texts) where T : CustomPopup
        {
            var p = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            foreach (var f in texts) typeof(T).GetField(f).SetValue(p, new GameObject(f, typeof(Text)));
            Start.Placeholders.Fill(p.gameObject);
            return p;
        }

        /// <summary>
        /// Reads the Text of each named field's GameObject, in the order the names are given.
        /// </summary>
        static string[] Texts(Component p, params string[] fields) =>
            fields.Select(f => ((GameObject)p.GetType().GetField(f).GetValue(p)).GetComponent<Text>().text).ToArray();

        // Nothing opens these popups (JOBS: popups no file opens); what their own code does once open.
        [Fact]
        public void ResultPopups_AsFarAsTheirOwnCodeGoes()
        {
            ToMenu();
            var done = new List<string>();
            string[] six = { "BRank", "Weight", "Kill", "Die", "Reward", "WinDesc" };
            var win = Popup<WinPopup>(six);
            // The six strings fill the six fields in the same order, as the next check shows.
            win.OpenWithData("1", "20", "3", "0", "60", "Winner", () => done.Add("win"));
            Assert.Equal(new[] { "1", "20", "3", "0", "60", "Winner" }, Texts(win, six));
            win.Confirm();
            var lose = Popup<LosePopup>(six.Append("killBy").ToArray());
            // The loser's fields are not filled in argument order: the first string goes to
            // killBy, the second to BRank and the sixth to Reward.
            lose.OpenWithData("Bob", "7", "5", "1", "2", "20", "Again", () => done.Add("lose cancel"), () => done.Add("lose ok"));
            Assert.Equal(new[] { "Bob", "7", "20" }, Texts(lose, "killBy", "BRank", "Reward"));
            // Cancel runs only the cancel callback, which is why "lose ok" never appears in the
            // final list.
            lose.Cancel();
            var treasure = Popup<TreasurePopup>("Coin");
            treasure.OpenWithData("120", () => done.Add("treasure"));
            Assert.Equal("120", Texts(treasure, "Coin")[0]);
            treasure.Confirm();
            var reward = Popup<RewardCoinPopup>("mBonusCoin", "mAdsCoin");
            // The bonus is the string "60", while the ad coins are the number 120 and show as
            // "120".
            reward.OpenWithData("60", 120, null, s => done.Add("again " + s), c => done.Add("ads " + c));
            Assert.Equal(new[] { "60", "120" }, Texts(reward, "mBonusCoin", "mAdsCoin"));
            // PlayAgain passes the bonus string to its callback, giving "again 60".
            reward.PlayAgain();
            reward.ILikeAds();                                            // the daily-limit alert, no ad
            Assert.Equal(Say("^POPS_GET_ENOUGH_COIN_TODAY"), Alert);
            var exchange = Popup<ExchangePopup>();
            exchange.openWithCode("ABC");
            exchange.onExchange();                                        // empty bodies
            Engine.RunFrames(2);
            // Only these four callbacks ran, in this order: neither the ad callback nor "lose ok"
            // was called.
            Assert.Equal(new[] { "win", "lose cancel", "treasure", "again 60" }, done);
            // Unity's == reports destroyed objects as null, so the four popups that closed are
            // gone while the exchange popup is still there.
            Assert.True(win == null && lose == null && treasure == null && reward == null && exchange != null);
        }
    }
}
