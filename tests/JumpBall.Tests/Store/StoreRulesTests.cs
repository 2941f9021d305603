using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ads;
using LitJson;
using Store;
using UnityEngine;
using Xunit;
using static JumpBall.Tests.Store.StoreTests;

namespace JumpBall.Tests.Store
{
    /// <summary>The rules the store's and the chests' jobs rest on.</summary>
    public class StoreRulesTests : IDisposable
    {
        public void Dispose() => TestHost.Stop();

        // Three crowns, highest first, read as digits: 222 gold, 2xx silver, the rest bronze; anything but three is no chest.
        [Theory]
        [InlineData("222", TreasureType.Gold)]
        [InlineData("221", TreasureType.Silver)]
        [InlineData("012", TreasureType.Silver)]
        [InlineData("200", TreasureType.Silver)]
        [InlineData("111", TreasureType.Bronze)]
        [InlineData("100", TreasureType.Bronze)]
        [InlineData("000", TreasureType.Bronze)]
        [InlineData("22", TreasureType.Error)]
        [InlineData("", TreasureType.Error)]
        public void ChestKindFromCrowns(string crowns, TreasureType expected)
        {
            var list = crowns.Select(c => new CrownEntry((CrownType)(c - '0'), 0, CrownMode.defualt, 0)).ToList();
            Assert.Equal(expected, CrownAndTreasureManager.Instance.GetTreasureType(list));
            if (list.Count == 3)
            {
                list[1].needPlayAnimation = true;
                Assert.Equal(TreasureType.NeedPlayAnimation, CrownAndTreasureManager.Instance.GetTreasureType(list));
            }
        }

        // This is the Android build: an entry shows for "all" or "android", or when it names no platform.
        [Theory]
        [InlineData(null, true)]
        [InlineData("[\"all\"]", true)]
        [InlineData("[\"android\"]", true)]
        [InlineData("[\"ios\",\"android\"]", true)]
        [InlineData("[\"ios\"]", false)]
        [InlineData("[\"webgl\"]", false)]
        [InlineData("[\"pc\"]", false)]
        public void DisplayPlatform(string platforms, bool shown)
        {
            var entry = new SkinEntry();
            entry.Parse(JsonMapper.ToObject("{\"id\":\"9\",\"name\":\"n\",\"price\":1,\"default\":false,\"skill\":\"0\""
                + (platforms == null ? "" : ",\"display_platform\":" + platforms) + "}"), new Dictionary<string, SkillEntry>());
            Assert.Equal(shown, entry.isDisplayEnable);
        }
        static string Buttons(Component cell) => string.Join(",", new[] { "mSkinPurchase", "mGemButton", "mBtnAd", "mBtnOnlyShow", "mIAPButton", "mButtonOnlyShow" }
            .Select(n => cell.transform.Find(n)).Where(t => t != null && t.gameObject.activeSelf).Select(t => t.name));

        // The price code picks a cell's button: 0/1 coins, 2 ads, 20 gems, 40 (or a chest item) shown only, 30-32 real
        // money (31 shown only once ads are removed); nothing once owned.
        [Fact]
        public void PriceCodes_PickTheCellsButton()
        {
            ToMenu(econ => econ["remove_ads"] = true);
            Call("CartoonMenuController.openStore 0");
            string[] codes = { "", "mSkinPurchase", "mGemButton", "mBtnAd", "mBtnOnlyShow" };
            Assert.Equal(codes, new[] { "0", "1", "2", "3", "4" }.Select(id => Buttons(Cell<ScrollSkinItemIndexCallback>(id))));
            Assert.Equal(Say("^SKIN_4_SUB"), Cell<ScrollSkinItemIndexCallback>("4").mTextOnlyShow.text);
            Assert.Equal(codes, new[] { "3000", "3001", "3002", "3003", "3004" }.Select(id => Buttons(Cell<ScrollTileItemIndexCallback>(id))));
            Assert.Equal(codes.Skip(1), new[] { "2001", "2002", "2003", "2004" }.Select(id => Buttons(Cell<ScrollSyrupItemIndexCallback>(id))));
            Assert.Equal(new[] { "mSkinPurchase", "mGemButton", "mIAPButton", "mButtonOnlyShow", "mIAPButton", "mGemButton" },
                new[] { "1101", "1102", "1201", "1202", "1203", "1204" }.Select(id => Buttons(Cell<ScrollCrownItemIndexCallback>(id))));
        }

        // A rental counts down in its cell (and can still be bought); one ended is not owned; when the server ends it,
        // the next reply carries that and the cell drops the countdown, noting the id as expired.
        [Fact]
        public void Rental_CountsDownThenExpires()
        {
            ToMenu(econ =>
            {
                econ["rentals"]["3001"] = DateTime.UtcNow.AddHours(1).ToString("o");
                econ["rentals"]["2"] = DateTime.UtcNow.AddMinutes(-1).ToString("o");
            });
            Call("CartoonMenuController.openStore 1");
            var tile = Cell<ScrollTileItemIndexCallback>("3001");
            Assert.StartsWith("00:59:", tile.mExpireText.text);
            Assert.Equal("mSkinPurchase", Buttons(tile));
            Assert.Equal("3001", PlayerPrefs.GetString(StoreSkinController.TIME_LIMIT_ITEM_ID));
            Assert.False(Cell<ScrollSkinItemIndexCallback>("2").mExpireText.gameObject.activeSelf);
            Assert.Equal(OwnedItemType.NotOwned, UserDao.Instance.GetOwnedItemType("2"));
            Econ["rentals"]["3001"] = DateTime.UtcNow.AddSeconds(-1).ToString("o");
            Call("Store.StoreSkinController.onPurchaseSyrug " + At("2002"));
            Call("PurchaseSyrupPopup.PurchaseSyrup");
            Engine.RunFor(1.5f);
            Assert.False(tile.mExpireText.gameObject.activeSelf);
            Assert.Equal("3001", PlayerPrefs.GetString(StoreSkinController.EXPIRED_ITEM_ID));
            Assert.Equal("", PlayerPrefs.GetString(StoreSkinController.TIME_LIMIT_ITEM_ID));
        }

        // Ads to end a chest cooldown: remaining seconds over 4800 s an ad, rounded up; clocks show h:m:s only (a day
        // dropped); the cooldown is kept for the next start.
        [Fact]
        public void ChestCooldown_AdsNeededAndClock()
        {
            ToMenu();
            foreach (var (seconds, ads) in new[] { (4790, "1"), (4810, "2"), (26 * 3600 + 30, "20") })
            {
                CrownAndTreasureManager.Instance.CoolDown = DateTime.Now.AddSeconds(seconds);
                Call("OpenTreasureController.GoToSkinBtDidClicked");
                Assert.Equal(ads, Chests.CDCount.text);
            }
            Call("OpenTreasureController.UpdateCrownUI");
            Assert.StartsWith("02:00:", Chests.CdText.text);
            Call("CartoonMenuController.openStore 3");
            var cell = Cell<ScrollCrownItemIndexCallback>("1100");
            Assert.Equal("20", cell.mAdCDPrice.text);
            Assert.StartsWith("02:00:", cell.mAdCDTimeText.text);
            Assert.False(cell.mButtonOpen.gameObject.activeSelf);
            Assert.Equal(CrownAndTreasureManager.Instance.CoolDown.ToString(), UserDao.Instance.TreasureCooldown);
        }

        // The badge counts the chests the balance buys, greedily in list order (coin chests 200 then 500, gem chests 20,
        // 50, 80); hidden at 0, "99+" past 99. An affordable chest's cell glows.
        [Fact]
        public void AffordableChests_Badge()
        {
            ToMenu();
            foreach (var (money, gems, badge) in new[] { (199, 19, null), (250, 0, "1"), (700, 0, "3"), (0, 45, "2"), (999, 99, "8"), (20000, 0, "99+") })
            {
                var econ = JsonMapper.ToObject(UserDao.Instance.UserEconomicInfo.ToJson());
                econ["money"] = money;
                econ["gems"] = gems;
                UserDao.Instance.UserEconomicInfo = econ;
                Call("CartoonMenuController.openStore 3");
                Assert.Equal(badge != null, Shop.mAvaliablePurchaseCrownNumImg.gameObject.activeSelf);
                if (badge != null) Assert.Equal(badge, Shop.mAvaliablePurchaseCrownNumText.text);
                Assert.Equal(money >= 200, Cell<ScrollCrownItemIndexCallback>("1101").mAvaliablePurchaseCrownLight.gameObject.activeSelf);
            }
        }

        // The chest ad: 5 a day (the A/B config's treasureFreeTimes), counters reset once a day after 5 am; the reward ad
        // 5 a day; the offline revive ad waits 60 s (inclusive) after the last; none with ads removed.
        [Fact]
        public void AdGating_DailyCapsAndCooldowns()
        {
            ToMenu();
            var ads = ADSABController.getInstance();
            PlayerPrefs.SetInt("uClredAdPlayTimesToday", 1);
            PlayerPrefs.SetString("uClrAdPlayTimestamp", DateTime.Now.ToString());
            foreach (var (played, shown) in new[] { (4, true), (5, false) })
            {
                PlayerPrefs.SetInt(ADSABController.GAME_TREASURE_STORE_AD_PLAY_TIME, played);
                PlayerPrefs.SetInt(ADSABController.CHECKING_AD_PLAY_TIME, played);
                Assert.Equal(new[] { shown, shown }, new[] { ads.shouldShowGameTreasureStoreAd(), ads.shouldShowRewardAd(1) });
            }
            CrownAndTreasureManager.Instance.CoolDown = DateTime.Now.AddHours(1);
            Call("OpenTreasureController.GoToSkinBtDidClicked");
            Assert.False(Chests.CDPop.gameObject.activeSelf);             // no ad left: straight to the shop
            Assert.Equal(3, Shop.GetComponent<Canvas>().sortingOrder);

            PlayerPrefs.SetString("uClrAdPlayTimestamp", DateTime.Now.AddDays(-1).ToString());
            ads.shouldShowGameTreasureStoreAd();                          // a new day: yesterday's reset is forgotten
            Assert.Equal(0, PlayerPrefs.GetInt("uClredAdPlayTimesToday"));
            bool after5 = DateTime.Now.Hour > 5;
            Assert.Equal(after5, ads.shouldShowGameTreasureStoreAd());
            Assert.Equal(after5 ? 0 : 5, PlayerPrefs.GetInt(ADSABController.GAME_TREASURE_STORE_AD_PLAY_TIME));

            PlayerPrefs.SetInt(ADSABController.GAME_OFFLINE_REBORN_AD_PLAY_TIME, 0);
            long now = DateUtil.getTimeStamp(true, true);
            foreach (var (ago, shown) in new[] { (30, false), (120, true) })
            {
                PlayerPrefs.SetString(ADSABController.GAME_OFFLINE_REBORN_AD_CD_TIME, (now - ago).ToString());
                Assert.Equal(shown, ads.shouldShowGameOfflineRebornAd());
            }
            var econ = JsonMapper.ToObject(UserDao.Instance.UserEconomicInfo.ToJson());
            econ["remove_ads"] = true;
            UserDao.Instance.UserEconomicInfo = econ;
            Assert.False(ads.shouldShowGameOfflineRebornAd());
        }
    }
}
