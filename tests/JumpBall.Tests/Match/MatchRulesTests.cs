using System;
using System.Linq;
using System.Reflection;
using JumpBall.Master;
using UnityEngine;
using Xunit;
using static JumpBall.Tests.Match.Match;

namespace JumpBall.Tests.Match
{
    /// <summary>The rules the master plays the match by, reached as the program reaches them, in a running offline match.</summary>
    public class MatchRulesTests : IDisposable
    {
        public void Dispose() => TestHost.Stop();

        // A landing flips a cross outward: a tile d away after 0.00139 d^3 s (d < 6), else 0.00556 d^2 + 0.0333 d s,
        // taking the jumper's colour and owner (on the client too); a kill hands tiles on, a fall frees them.
        [Fact]
        public void FlipWaveColoursAndOwners()
        {
            Play();
            PastStart();
            var bot = Bots(1)[0];
            Place(ServerMe, 15.5f, 6);
            Place(bot, 0.5f, 0);
            bot.PickUpValue = 0;
            Func<int, ClientTileController> arm = d => Tile(0.5f + d, 0);
            var cross = Enumerable.Range(-7, 15).SelectMany(d => new[] { Tile(0.5f + d, 0), Tile(0.5f, d) }).Distinct().ToList();
            foreach (var t in cross) t.ChangeOwner(null);   // blank, as a fall leaves them
            bot.FallToFlipTiles(bot.Position, new Vector4(7, 7, 7, 7));
            Assert.Equal(bot.Color, arm(0).Color);
            Engine.RunFor(0.12f);   // d <= 4 (0.089 s)
            Assert.All(Enumerable.Range(1, 4), d => Assert.Equal(bot.Color, arm(d).Color));
            Assert.All(Enumerable.Range(5, 3), d => Assert.NotEqual(bot.Color, arm(d).Color));
            Engine.RunFor(0.15f);   // d = 5 (0.174 s), not 6 (0.40 s)
            Assert.Equal(bot.Color, arm(5).Color);
            Assert.NotEqual(bot.Color, arm(6).Color);
            Engine.RunFor(0.3f);    // d = 7 (0.506 s)
            Assert.Equal(29, cross.Count);
            Assert.All(cross, t => { Assert.Equal(bot.Color, t.Color); Assert.Same(bot, t.Owner); });
            Assert.Contains(cross, t => t.PickUp != null);   // beans on flipped blank tiles (35 % each)
            var client = Gc.MapController;
            Func<ClientTileController, TileController> shown = t => client.getFalledTileWithCoordinate(t.Position);
            Assert.All(cross, t => Assert.Equal(bot.PlayerId, shown(t).OwnerPlayerId));

            ServerMe.PickUpValue = 16;
            Place(ServerMe, 1.5f, 0);
            ServerMe.FallToFlipTiles(ServerMe.Position, Vector4.one);
            Engine.RunFor(0.2f);
            Assert.Equal(bot.BallStateMachine.DeadState, bot.BallStateMachine.ActiveState);
            Assert.All(cross, t => { Assert.Same(ServerMe, t.Owner); Assert.Equal(ServerMe.Color, t.Color); });
            Assert.All(cross, t => Assert.Equal(Me.PlayerId, shown(t).OwnerPlayerId));
            Assert.Equal(Me.MyColor, shown(arm(-7)).Color);
            Place(ServerMe, -20.6f, 0);
            Assert.Equal(ServerMe.BallStateMachine.DeadState, ServerMe.BallStateMachine.ActiveState);
            Assert.All(cross, t => { Assert.Null(t.Owner); Assert.Equal(0, t.Color); });
            Assert.DoesNotContain(Server.ColorsTiles.Values, colour => colour.Overlaps(cross));   // no colour's list keeps them
            Assert.Equal(0, shown(arm(-7)).Color);
        }

        // Level n takes n^2 pickups in all; size 0.3 + 0.1 per level; losses lower it. The client's ball follows.
        [Fact]
        public void PickupsToLevel()
        {
            Play();
            var cases = new[] { (1, 1), (3, 1), (4, 2), (8, 2), (9, 3), (30, 5), (36, 6), (35, 5), (0, 0) };
            foreach (var (value, level) in cases)
            {
                ServerMe.PickUpValue = value;
                Engine.RunFrames(1);
                Assert.Equal(level, ServerMe.Level);
                Assert.Equal(level, Me.Level);
                Assert.Equal(0.3f + 0.1f * level, Me.transform.localScale.x, 3);
                Assert.Equal(value, Me.pickUpCount);
            }
        }

        // A flipped tile hits the balls on it: same colour or higher level is damage (knocked away, +x here), else death;
        // at difficulty 1 the player is only damaged.
        [Theory]
        [InlineData(2, 2, false, false, "killed")]
        [InlineData(1, 3, false, false, "damaged")]
        [InlineData(5, 0, true, false, "damaged")]
        [InlineData(5, 0, false, true, "damaged")]
        public void KillOrDamageByLevelAndColour(int jumperLevel, int victimLevel, bool sameColour, bool botJumps, string result)
        {
            Play();
            PastStart();
            var bot = Bots(1)[0];
            var jumper = botJumps ? bot : ServerMe;
            var victim = botJumps ? ServerMe : bot;
            if (sameColour) bot.InitParticipant(bot.PlayerId, ServerMe.Color, bot.PlayerName, bot.SkinId, bot.TileSkinId);
            jumper.PickUpValue = jumperLevel * jumperLevel;
            victim.PickUpValue = victimLevel * victimLevel;
            Place(jumper, 0.5f, 0);
            Place(victim, 1.5f, 0);
            int kills = Ball(jumper).KilledCount;
            jumper.FallToFlipTiles(jumper.Position, Vector4.one);
            Engine.RunFor(0.1f);
            var state = victim.BallStateMachine;
            Assert.Equal(result, state.ActiveState == state.DeadState ? "killed" : state.ActiveState == state.BeDamagedShiftingState ? "damaged" : state.ActiveState.ToString());
            Assert.Equal(kills + (result == "killed" ? 1 : 0), Ball(jumper).KilledCount);
            Assert.Equal(result == "killed", Ball(victim).Fsm.ActiveStateName == "BeKilled");
            if (result == "damaged")
            {
                Assert.Equal(1, victim.beDamagedFlyDirection);
                Engine.RunFor(1);
                Assert.True(victim.Position.x > 2.5f);
            }
        }

        // Off the map is a fall death; revived, the ball is immune for 3 s.
        [Fact]
        public void FallDeathAndRespawnImmunity()
        {
            Play();
            PastStart();
            var bot = Bots(1)[0];
            bot.PickUpValue = 25;
            Place(ServerMe, 0.5f, 0);
            ServerMe.PickUpValue = 4;
            Place(ServerMe, -20.6f, 0);
            Assert.Equal(ServerMe.BallStateMachine.DeadState, ServerMe.BallStateMachine.ActiveState);
            Assert.Equal(0, ServerMe.PickUpValue);
            Assert.Equal("FallDie", Me.Fsm.ActiveStateName);

            TestHost.Tap("call GameController.OnReborn");
            int hits = ServerMe.TotalBeDamagedCount;
            Assert.True(ServerMe.IsImmortal);
            Assert.False(ServerMe.CheckIfCanBeAttacked());
            var at = ServerMe.Position;
            Place(bot, at.x + 1, at.z);
            bot.FallToFlipTiles(bot.Position, Vector4.one);
            Engine.RunFor(1);
            Assert.Equal(hits, ServerMe.TotalBeDamagedCount);
            Engine.RunFor(2.2f);
            Assert.False(ServerMe.IsImmortal);
            Assert.True(ServerMe.CheckIfCanBeAttacked());
        }

        // The crown goes to the top scorer (ties: the earlier); each holder's time counts, on the client too.
        [Fact]
        public void CrownAndItsHoldTime()
        {
            Play();
            PastStart();
            var bot = Bots(1)[0];
            bot.PickUpValue = 0;
            ServerMe.PickUpValue = 40;
            Assert.Same(ServerMe, Server.MostPickUpPlayer);
            bot.PickUpValue = 50;
            Assert.Same(bot, Server.MostPickUpPlayer);
            int botHeld = bot.TotalKeepCrownTime, meHeld = ServerMe.TotalKeepCrownTime;
            Engine.RunFor(2);
            ServerMe.PickUpValue = bot.PickUpValue;            // equal, but later: the crown stays
            Assert.Same(bot, Server.MostPickUpPlayer);
            ServerMe.PickUpValue = bot.PickUpValue + 10;
            Assert.Same(ServerMe, Server.MostPickUpPlayer);
            Assert.InRange(bot.TotalKeepCrownTime - botHeld, 1950, 2100);
            Engine.RunFrames(1);
            Assert.Equal(bot.TotalKeepCrownTime, Ball(bot).TotalKeepCrownTime);
            Assert.True(Me.crownModel.activeSelf);
            Assert.Same(Me, Gc.biggestBall);
            Engine.RunFor(3);
            ServerMe.PickUpValue = 2;                          // a loss hands it back to the best
            Assert.Same(bot, Server.MostPickUpPlayer);
            Assert.InRange(ServerMe.TotalKeepCrownTime - meHeld, 2950, 3100);
            Engine.RunFrames(1);
            Assert.Equal(ServerMe.TotalKeepCrownTime, Me.TotalKeepCrownTime);
        }

        // At the end balls rank by pickups and the player gets the config's coins for its rank, unless at the day's cap.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CoinsByRankUnderTheDailyCap(bool atCap)
        {
            Play(inMenu: () => { if (atCap) UserDao.Instance.LimitingCoinsGainedLastDay = SkinDao.Instance.MaxCoinsOneDay; });
            PastStart();
            var bots = Bots(3);
            int money = UserDao.Instance.MoneyInt;
            TestHost.RunUntil(() => PhotonNetwork.ServerTimestamp > Server.GameEndTime - 500, 200, "the round's last moment");
            bots[0].PickUpValue = 60;
            bots[1].PickUpValue = 40;
            bots[2].PickUpValue = 5;
            ServerMe.PickUpValue = 20;                         // third (a last hit halves it at most)
            TestHost.RunUntil(() => Gc.gameOver, 200, "the round's end");
            Engine.RunFor(3);
            int coins = GlobalConfigManager.sOfflineRankCoins[2];
            Assert.Equal(3, RankController.Instance.GetMyRank());
            Assert.Equal("No.3", Text("ResultRank"));
            Assert.Equal(atCap ? "-1" : coins.ToString(), Text("ResultCoins"));
            Assert.Equal(atCap ? money : money + coins, UserDao.Instance.MoneyInt);
            Assert.Equal(atCap ? SkinDao.Instance.MaxCoinsOneDay : coins, UserDao.Instance.LimitingCoinsGainedLastDay);
        }

        // Each bot runs its best-scoring mode (if any scores 0 or more); it looks r tiles around; a bean beside an idle bot gets eaten.
        [Fact]
        public void BotsRunTheirBestScoringMode()
        {
            Play();
            Engine.RunFor(15);
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var bot in Server.AIPlayerIdParticipantDict.Values.Where(b => b.IsOnBoard))
            {
                var manager = typeof(ClientAIController).GetField("modeManager", flags).GetValue(bot.ClientAIController);
                var modes = ((System.Collections.IEnumerable)typeof(ModeManager).GetField("modeList", flags).GetValue(manager)).Cast<object>().ToList();
                var active = typeof(ModeManager).GetField("activeMode", flags).GetValue(manager);
                Assert.NotNull(active);
                Func<object, float> score = m => (float)m.GetType().GetField("lastCalcDesirablility").GetValue(m);
                float best = modes.Max(score);
                if (best >= 0) Assert.Equal(best, score(active));
            }
            var bot0 = Bots(1)[0];
            bot0.ClientAIController._isActionable = true;
            Place(bot0, 0.5f, 0);
            int blank, own, other;
            bot0.ClientAIController.AIUnitSensorManager.AIUnitTileSensor.GetNearByTilesColorCount(out blank, out own, out other, 2);
            Assert.Equal(25, blank + own + other);   // a bot looking 2 tiles around sees 5 x 5
            Server.ClientPickUpController.GeneratePickUp(Tile(1.5f, 0), 30);
            int before = bot0.PickUpValue;
            TestHost.RunUntil(() => bot0.PickUpValue > before, 5, "the bot eating the bean");
        }
    }
}
