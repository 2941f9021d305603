using System;
using System.IO;
using System.Linq;
using JumpBall.Master;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using static JumpBall.Tests.Match.Match;

namespace JumpBall.Tests.Match
{
    /// <summary>The match's jobs, from the menu's play button, as the player's taps and touches drive them.</summary>
    public class MatchTests : GameTest
    {
        // The master starts the round on the first ready player, with bots named from name.txt that act for 180 s
        // (plus the freeze); then the results, and "back" to the menu.
        [Fact]
        public void OfflineMatchAgainstBots()
        {
            Play();
            var names = File.ReadAllLines(Path.Combine(Engine.DataFolder, "Resources", "name.txt")).Select(n => n.Trim()).ToList();
            Assert.True(Server.GameStarted);
            Assert.Equal(10, Server.AIPlayerIdParticipantDict.Count);   // 40 x 15 tiles, one bot per 60
            Assert.All(Server.AIPlayerNameParticipantDict.Keys, n => Assert.Contains(n.Split('(')[0], names));
            Assert.Equal(11, Gc.AllPlayerIdParticipantDict.Count);
            var start = Server.AIPlayerIdParticipantDict.Values.ToDictionary(b => b, b => b.Position);
            Engine.RunFor(40);
            Assert.Contains(start, s => (s.Key.Position - s.Value).magnitude > 2);
            Assert.Contains(Server.AIPlayerIdParticipantDict.Values, b => Server.ColorsTiles[b.Color].Count > 0);
            TestHost.RunUntil(() => Gc.gameOver, 200, "the round's end");
            Assert.InRange(Time.time, 185, 200);
            TestHost.RunUntil(() => Object.FindObjectOfType<NewGameOverPopup>() != null, 5, "the results");
            Assert.StartsWith("No.", Text("ResultRank"));
            TestHost.Tap("call NewGameOverPopup.onBack");
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu" && CartoonMenuController.instance.isFirstUpdateCalled, 10, "the menu");
            Assert.Null(PhotonNetwork.room);
        }

        // The stick rolls the ball at its tile's speed; a held jump rises; the landing flips a cross to the player's colour.
        [Fact]
        public void BallMovesJumpsAndFlips()
        {
            Play();
            PastStart();
            Bots(0);
            Place(ServerMe, 0.5f, 0);
            var from = Me.transform.localPosition;
            Stick(1);
            Engine.RunFor(1);
            Stick(0);
            float moved = Me.transform.localPosition.x - from.x;
            Assert.InRange(moved, 0.5f, 3.1f);
            var tile = Tile(Me.transform.localPosition.x, 0);
            Assert.Equal(tile.Color == ServerMe.Color ? 3f : tile.Color == 0 ? 2f : 1f, Me.speed);

            var landing = Me.transform.localPosition;
            ETCInput.SetButton("button jump", true);
            Engine.RunFrames(3);
            Assert.Equal("JUMP", Me.Fsm.ActiveStateName);
            Assert.True(Me.mModel.transform.localPosition.y > 0.5f);
            ETCInput.SetButton("button jump", false);
            TestHost.RunUntil(() => Me.Fsm.ActiveStateName != "JUMP", 3, "the landing");
            Engine.RunFor(1);
            var center = Server.ClientMapController.GetTileWithCoordinate(landing);
            Assert.Equal(ServerMe.Color, center.Color);
            Assert.All(new[] { 1, -1 }, d => Assert.Equal(ServerMe.Color, Tile(center.Position.x + d, center.Position.z).Color));
            Assert.Equal(Me.MyColor, Gc.MapController.getFalledTileWithCoordinate(landing).Color);
            Assert.Equal(3f, Me.speed);
        }

        // A bean the ball touches is eaten (trigger, EatPickUp): level and size grow; the top scorer wears the crown.
        [Fact]
        public void BeansGrowTheBallAndTheCrownGoesToTheTopScorer()
        {
            Play();
            PastStart();
            var bot = Bots(1)[0];
            Place(bot, -10.5f, 0);
            bot.PickUpValue = 3;
            Place(ServerMe, 5.5f, 0);
            ServerMe.PickUpValue = 0;
            Server.ClientPickUpController.ClearPickUp(Tile(5.5f, 0));
            Server.ClientPickUpController.GeneratePickUp(Tile(6.5f, 0), 5);
            Engine.RunFrames(2);
            Assert.NotNull(Tile(6.5f, 0).PickUp);
            Stick(1);
            TestHost.RunUntil(() => Tile(6.5f, 0).PickUp == null, 3, "the bean eaten");
            Stick(0);
            Assert.Equal(5, ServerMe.PickUpValue);
            Engine.RunFrames(3);
            Assert.Equal(2, Me.Level);
            Assert.Equal(0.5f, Me.transform.localScale.x, 3);
            Assert.Equal("3", Text("LevelText"));
            Assert.Same(ServerMe, Server.MostPickUpPlayer);
            Assert.True(Me.crownModel.activeSelf);
            Assert.Equal(Me.PlayerName, Text("CrownBroadcastText"));
        }

        // The HUD: the clock, kills and the multi-kill voice, the level.
        [Fact]
        public void HudShowsTimeLevelKillsAndCrown()
        {
            Play();
            Assert.Equal("03:07", Text("TimeText"));   // 180 s and the opening freeze
            PastStart();
            Assert.Equal("02:57", Text("TimeText"));
            var bots = Bots(2);
            foreach (var bot in bots) bot.PickUpValue = 0;   // below the player's level, whatever they ate before
            ServerMe.PickUpValue = 9;
            Place(ServerMe, 0.5f, 0);
            Place(bots[0], 1.5f, 0);
            Place(bots[1], -0.5f, 0);
            ServerMe.FallToFlipTiles(ServerMe.Position, Vector4.one);
            Engine.RunFor(0.5f);
            Assert.Equal(2, Me.KilledCount);
            Assert.Equal("2", Text("KillsText"));
            Assert.Equal("4", Text("LevelText"));
            // The double-kill voice, queued behind the first kill's: played, or logged as missing from the audio bundle.
            Engine.RunFor(1.5f);
            var voices = AudioManager.instance.GetComponents<AudioSource>().Select(a => a.clip?.name ?? "");
            Assert.Contains("002_double_kill_", string.Join(" ", voices) + log);
        }

        // Death: the offline revive interstitial (outside its cool-down), the revive screen; revive, or leave to the menu.
        [Fact]
        public void DeathThenReviveOrLeave()
        {
            Play();
            PastStart();
            Bots(0);
            Place(ServerMe, 19.5f, 0);
            Stick(1);
            TestHost.RunUntil(() => Me.Fsm.ActiveStateName == "FallDie", 3, "the fall");
            Stick(0);
            TestHost.RunUntil(() => GameRebornUIController.Instance.gameObject.activeSelf, 3, "the revive screen");
            Assert.Equal(Me.PlayerName, Text("KillerName"));
            Assert.Equal(1, PlayerPrefs.GetInt(Ads.ADSABController.GAME_OFFLINE_REBORN_AD_PLAY_TIME));
            TestHost.Tap("call GameRebornUIController.RebornBtDidClicked");
            Engine.RunFor(1);
            Assert.Equal("IDLE", Me.Fsm.ActiveStateName);
            Assert.True(Me.mModel.activeSelf);
            Assert.True(ServerMe.IsImmortal && ServerMe.IsOnBoard);

            Place(ServerMe, -19.5f, 0);
            Stick(-1);
            TestHost.RunUntil(() => GameRebornUIController.Instance.gameObject.activeSelf, 5, "the second death");
            Assert.Equal(1, PlayerPrefs.GetInt(Ads.ADSABController.GAME_OFFLINE_REBORN_AD_PLAY_TIME));   // in its cool-down
            TestHost.Tap("call GameRebornUIController.ExitBtDidClicked");
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu", 5, "the menu");
            Engine.RunFor(200);   // the left match's master is gone: no round end pays it
            Assert.DoesNotContain("/offline", log.ToString());
        }

        // Results: rank, coins, the chests' crown, the rank kept; double coins by a reward ad; share the capture; back.
        [Fact]
        public void ResultsDoubleCoinsShareAndBack()
        {
            Play();
            int money = UserDao.Instance.MoneyInt;
            TestHost.RunUntil(() => Gc.gameOver, 200, "the round's end");
            TestHost.RunUntil(() => Object.FindObjectOfType<GameOverDoubleCoinsPopup>() != null, 15, "the double coins offer");
            int rank = RankController.Instance.GetMyRank(), coins = GlobalConfigManager.sOfflineRankCoins[rank - 1];
            Assert.Equal("No." + rank, Text("ResultRank"));
            Assert.Equal(coins.ToString(), Text("ResultCoins"));
            Assert.Equal(money + coins, UserDao.Instance.MoneyInt);
            Assert.Equal(rank, PlayerPrefs.GetInt(GameOverPopup.KEY_BEST_RANK));
            Assert.Single(CrownAndTreasureManager.Instance.mCrowns);
            Assert.Equal(CrownType.Bronze, CrownAndTreasureManager.Instance.mCrowns[0].mType);   // difficulty 1

            TestHost.Tap("call GameOverDoubleCoinsPopup.Confirm");
            TestHost.RunUntil(() => Text("ResultCoins") == (coins + 50).ToString(), 5, "the doubled coins");
            Assert.Equal(money + coins + 50, UserDao.Instance.MoneyInt);

            TestHost.RunUntil(() => Object.FindObjectOfType<EndMatchScreenCap>() != null, 3, "the capture view");
            TestHost.Tap("call NewGameOverPopup.onShare");
            Assert.True(File.Exists(EndMatchScreenCap.END_CAPTURE_PATH));
            // The shared text: the rank, the kills and the pick-ups under their labels.
            Assert.Contains("Rank: " + rank + ", Kills: " + Me.KilledCount + ", Pick-ups: " + Me.pickUpCount, log.ToString());
            TestHost.Tap("call NewGameOverPopup.onBack");
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu", 5, "the menu");
        }

        // The fireworks button spends an owned prop (a new player has one) on the server and plays the effect.
        [Fact]
        public void FireworksProp()
        {
            Play();
            string prop = Object.FindObjectOfType<PropFireWork>().mPropId;
            Assert.Equal(1, UserDao.Instance.getItemCount(prop));
            Assert.Equal("1", Text("FireworksCount"));
            Press("button fireworks", 0.1f);
            Engine.RunFor(0.5f);
            Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
            Assert.Equal(0, UserDao.Instance.getItemCount(prop));
            Press("button fireworks", 0.1f);
            Engine.RunFor(1.5f);
            Assert.Single(Object.FindObjectsOfType<ParticleSystem>());   // none left
            Assert.Equal("0", Text("FireworksCount"));
        }

        // The guide: its videos, then room "Mode" guide on 13 x 5; Act1 locks the jump, Act2 moving, Act3 highlights beans.
        [Fact]
        public void GuideMode()
        {
            Play(guide: true);
            for (int i = 0; i < 4 && !Gc.IsInitFinished; i++)
            {
                Assert.NotNull(Object.FindObjectOfType<GuideVideoPopup>());
                TestHost.Tap("call GuideVideoPopup.onNextVideoGuide");
            }
            TestHost.RunUntil(() => Gc.IsInitFinished, 5, "the guide's round");
            Assert.Equal(new Vector2(13, 5), Server.ClientMapController.MapSize);
            Assert.Equal("guide", PhotonNetwork.room.CustomProperties["Mode"]);
            Assert.Equal(2, Server.AIPlayerIdParticipantDict.Count);   // bots that stand still
            Assert.Equal("Act1", GuideController.Instance.Fsm.ActiveStateName);
            Press("button jump", 0.2f);
            Assert.NotEqual("JUMP", Me.Fsm.ActiveStateName);
            Stick(1);
            Engine.RunFor(2.5f);
            Stick(0);
            Assert.Equal("Act2", GuideController.Instance.Fsm.ActiveStateName);
            var at = Me.transform.localPosition;
            Stick(-1);
            Engine.RunFor(0.5f);
            Stick(0);
            Assert.Equal(at, Me.transform.localPosition);
            Press("button jump", 0.1f);
            Assert.Equal("Act3", GuideController.Instance.Fsm.ActiveStateName);
            // No master rule makes beans in the guide (see the report): one is put down as the master would.
            var tile = Server.ClientMapController.GetTileWithCoordinate(Me.transform.localPosition);
            var free = new[] { 1, -1, 2, -2, 3, -3 }.Select(d => Tile(tile.Position.x + d, tile.Position.z)).First(t => t != null && t.ballList.Count == 0);
            Server.ClientPickUpController.GeneratePickUp(free, 1);
            Engine.RunFrames(2);
            Assert.True(Object.FindObjectsOfType<PickUpController>().Single().HighlightUI.activeSelf);
            Stick(free.Position.x > tile.Position.x ? 1 : -1);
            TestHost.RunUntil(() => GuideController.Instance.Fsm.ActiveStateName == "Done", 5, "the bean eaten");
        }

        // Debug overlays: the tuning panel and the bots' difficulty.
        [Fact]
        public void DebugOverlays()
        {
            Play(inMenu: () => CartoonMenuController.isDebugEnable = true);
            Engine.RunFrames(2);
            Assert.Equal("40", Object.FindObjectOfType<DebugConfigController>().mapSizeXObj.text);
            Assert.Equal(Server.Plugin.GlobalSensorManager.deadInfoSensor.difficult.ToString(), Text("DebugAIDifficultText"));
        }
    }
}
