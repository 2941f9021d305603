using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Rooms
{
    /// <summary>
    /// Online play, the friends room, invites, the network alerts, the host hand-over and AR/nearby play, from the
    /// menu by the player's taps (the start's commands), through NetworkManager and its FSMs, the Photon stand-in's
    /// local room and the game-server stand-in.
    /// </summary>
    public class RoomsTests : GameTest
    {
        static NetworkManager Nm => NetworkManager.Instance;
        static CreateRoomController Lobby => CreateRoomController.instance;
        static string Conn(string name) => Nm.fsmConnect.FsmVariables.GetFsmString(name).Value;
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        /// <summary>Boots, answers the first run's region popup (0 China/Beijing, 1 Auto, 2 Asia, 3 U.S., 4 Europe), waits for the menu.</summary>
        static void ToMenu(int region = 3)
        {
            TestHost.Boot();
            TestHost.RunUntil(() => Find<RegionPopup>() != null, 20, "the region popup");
            TestHost.Tap("call RegionPopup.SwitchState " + region);
            TestHost.RunUntil(() => CartoonMenuController.instance != null && CartoonMenuController.instance.isFirstUpdateCalled, 120, "the menu");
            UserManager.Instance.completePhase();
        }

        static void InArvin(string what) =>
            TestHost.RunUntil(() => GameController.Instance != null && PhotonNetwork.room != null, 60, what);

        /// <summary>The menu's friends-room button, then the popup's "create" button, or the code typed and "join".</summary>
        static void RoomPopup(string code)
        {
            TestHost.Tap("tap RoomBtn");
            if (code == null) { TestHost.Tap("call InputGameCodePopup.CreateRoom"); return; }
            TestHost.Tap("type RoomCodeField " + code);
            TestHost.Tap("call InputGameCodePopup.ConfirmCheckRoomCode");
        }

        static void ToLobby(string code = null)
        {
            RoomPopup(code);
            TestHost.RunUntil(() => Lobby != null && Lobby.gameObject.activeInHierarchy && Lobby.myPlayer != null, 60, "the lobby");
        }

        static CreateRoomPlayerUIController[] Cells() =>
            Lobby.ScrollViewContent.GetComponentsInChildren<CreateRoomPlayerUIController>();

        // ---- jobs ----

        [Fact]
        public void QuickOnlinePlay_SelectsTheSavedRegionConnectsAndLoadsTheMatchInARoom()
        {
            ToMenu(region: 3);   // U.S.: Oregon
            TestHost.Tap("call CartoonMenuController.HeroDidPick Endless");
            InArvin("the online match");
            Assert.Contains("on receive OregonIp in select ip state", log.ToString());
            Assert.Equal("127.0.0.1", Conn("SelectedIP"));
            Assert.False(Nm.isOfflineMode());
            Assert.False(PhotonNetwork.offlineMode);
            Assert.Equal("Arvin", SceneManager.GetActiveScene().name);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal("endless", PhotonNetwork.room.CustomProperties["Mode"]);
        }

        [Fact]
        public void CreateRoom_ShowsTheLobbyWithTheOwnerCodeNicknameColourAndSkin()
        {
            ToMenu(region: 4);   // Europe: Ireland
            ToLobby();
            string code = Lobby.RoomIdTXT.text;
            Assert.Matches("^[QWERTYUPASDFGHJKLZXCVBNM2-9]{5}5$", code);
            Assert.Equal(code, PhotonNetwork.room.Name);
            Assert.Null(Find<LoadingPopup>());
            var me = Assert.Single(Cells());
            Assert.Equal(CartoonMenuController.sName, me.NickName.text);
            Assert.Equal(UserDao.Instance.UserName, me.UserName.text);
            Assert.True(me.OwnerImage.gameObject.activeSelf);
            Assert.True(Lobby.PlayBt.gameObject.activeSelf);
            Assert.EndsWith(" 1/15", Lobby.RoomNameTXT.text);

            // Nickname typed and sent; the owned ink "2001" picked in the colour picker: colour 1.
            TestHost.Tap("type NickTF Bouncer");
            TestHost.Tap("call GameController.SendNickNameChangedRPC");
            TestHost.Tap("tap ItemBt");
            TestHost.Tap("call ItemController[itemId=2001].DidBeClicked");
            Engine.RunFrames(2);
            Assert.Equal("Bouncer", me.NickName.text);
            Color expected;
            ColorUtility.TryParseHtmlString("#" + ParticipantBase.ColorArray[0], out expected);
            Assert.Equal(expected, me.ColorImage.color);

            // Skin: the store opens over the lobby a second after the tap.
            Engine.RunFor(1.1f);
            TestHost.Tap("tap SkinBt");
            Engine.RunFor(1.1f);
            Assert.True(Lobby.SkinObj.activeInHierarchy);

            // Start: the owner's command goes to the Photon server's plugin (not rebuilt: nobody answers here).
            TestHost.Tap("tap Arvin/Canvas_CreateRoom/PlayBt");
            Assert.True(Lobby.gameObject.activeInHierarchy);
        }

        [Fact]
        public void JoinByCode_LooksTheRoomUpByItsRegionDigitAndJoinsIt()
        {
            ToMenu();
            ToLobby("k7qxm4");
            Assert.Contains("[game server] POST /photon-server/1.0/named-rooms/K7QXM4 -> 200", log.ToString());
            Assert.Equal("K7QXM4", Lobby.RoomIdTXT.text);
            Assert.Equal("K7QXM4", PhotonNetwork.room.Name);
            Assert.Single(Cells());
        }

        [Fact]
        public void JoinByCode_TheServerRefusesTheCode_TheLoadingGivesWayToTheDisconnectAlert()
        {
            ToMenu();
            lock (GameServer.StandInServer.FailPaths) GameServer.StandInServer.FailPaths.Add("/photon-server/1.0/named-rooms/");
            RoomPopup("ABCDE4");
            TestHost.RunUntil(() => Find<DisNetworkPopup>() != null, 10, "the disconnect alert");
            Assert.Null(Find<LoadingPopup>());
            Assert.Null(PhotonNetwork.room);
        }

        [Fact]
        public void Invite_SharesTheCodeNativelyAndOnFacebook()
        {
            ToMenu();
            ToLobby();
            string code = Lobby.RoomIdTXT.text;
            TestHost.Tap("tap CopyBt");
            Assert.Contains("url=https://game.example/room?code=" + code, log.ToString());
            TestHost.Tap("tap ShareBt");
            Assert.Contains("[Facebook stand-in] ShareLink https://game.example/room?code=" + code, log.ToString());
            TestHost.RunUntil(() => Find<LoadingPopup>() != null, 5, "the share result");
            Engine.RunFor(2f);   // the result closes itself after 1.5 s
            Assert.Null(Find<LoadingPopup>());
        }

        /// <summary>The FSM's actions for a refused join and a lost connection (the local room is never full and never drops).</summary>
        [Fact]
        public void RoomFullAndDisconnect_ShowTheCodesAlerts()
        {
            ToMenu();
            TestHost.Tap("call NetworkManager.RoomIsFull");
            Engine.RunFor(1f);
            Assert.Contains(Find<AlertPopup>().GetComponentsInChildren<Text>(), t => t.text == Honeti.I18N.instance.getValue("^NET_M_ROM_FULL"));
            TestHost.Tap("call NetworkManager.ShowDisconnectDialog");
            Assert.Contains("[PlatformDialog stand-in] SubmitOnly: Network Disconnected. Reconnecting...", log.ToString());
            TestHost.Tap("call NetworkManager.UpdateDisconnectedPop");   // in the menu: the popup alone
            TestHost.Tap("call DisNetworkPopup.Cancel");
            ToLobby();
            TestHost.Tap("call NetworkManager.UpdateDisconnectedPop");   // in a room: GameController's popup, whose close leaves
            TestHost.Tap("call DisNetworkPopup.Cancel");
            TestHost.RunUntil(() => CartoonMenuController.instance != null, 10, "the menu");
            Assert.Null(PhotonNetwork.room);
        }

        [Fact]
        public void HostHandOver_WithOnePlayer_TheMasterStaysAndNoOneQualifies()
        {
            ToMenu();
            TestHost.Tap("call CartoonMenuController.HeroDidPick Endless");
            InArvin("the online match");
            Engine.RunFor(Nm.fsmCalcAvg.FsmVariables.GetFsmFloat("Avg Time Calc Count Down").Value * 2 + 1);
            Assert.Equal("Wait", Nm.fsmCalcAvg.ActiveStateName);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.DoesNotContain("Master switch to me", log.ToString());
            PingLogic.Instance.SetLastPing(12f);
            PingLogic.Instance.SwitchToOtherMinPing();
            Assert.True(PhotonNetwork.isMasterClient);
        }

        /// <summary>The menu's AR button; the permissions as the absent iOS plugin would report them (by message to "ARMenu").</summary>
        static ARMenu OpenAR(string camera, string location, string bluetooth = null)
        {
            TestHost.Tap("tap ARBtn");
            var ar = ARMenu.Instance;
            Assert.Equal(9999f, ar.transform.localPosition.x);   // behind the loading popup until every check is back
            Assert.Equal(BluetoothLowEnergyState.UNSUPPORTED.ToString(), ar.textBluetoothStatus.text);
            if (bluetooth != null) TestHost.Tap("call ARMenu.OnCallbackBluetoothStatus " + bluetooth);
            TestHost.Tap("call ARMenu.OnCallbackCameraStatus " + camera);
            TestHost.Tap("call ARMenu.OnCallbackLocationStatus " + location);
            return ar;
        }

        /// <summary>
        /// Denied devices: the panel shows them and "Go on" stays disabled. ARMenu's solo branch (Bluetooth or location not
        /// ready) plays an offline AR match against bots; it shows the AR screen, which waits for ARKit's plane (absent).
        /// </summary>
        [Fact]
        public void ARMenu_DevicesDenied_PanelShowsThemAndTheSoloBranchStartsAnARMatch()
        {
            ToMenu();
            var ar = OpenAR("Denied", "Denied");
            Assert.Equal(0f, ar.transform.localPosition.x);
            Assert.Equal("Denied", ar.textCameraStatus.text);
            Assert.True(ar.cameraBtnController.mEnableButtonObj.activeSelf);
            Assert.False(ar.buttonGoOn.interactable);
            Assert.False(CartoonMenuController.instance.vsBotBtn.gameObject.activeInHierarchy);
            TestHost.Tap("call ARMenu.OnButtonGoOn");
            InArvin("the AR match");
            Assert.True(PhotonNetwork.offlineMode);
            Assert.Equal("AR", PhotonNetwork.room.CustomProperties["Mode"]);
            Assert.True(Nm.isARMode);
            Assert.False(Nm.isLocalMultiPlay);
            Engine.RunFrames(2);
            Assert.True(GameController.Instance.arKitManager.gameObject.activeInHierarchy);
        }

        [Fact]
        public void NearbyPlay_ScansSixSecondsFindsNoBeaconAndGetsTheDisconnectAlert()
        {
            ToMenu();
            OpenAR("Authorized", "Authorized", bluetooth: "Authorized");   // all ready: "Go on" by itself
            var pair = LocalMultiPlayPair.Instance;
            Assert.True(pair.gameObject.activeInHierarchy);
            Engine.RunFor(5.5f);
            Assert.Equal("0", pair.textCountDown.text);
            Assert.Null(Find<DisNetworkPopup>());
            Engine.RunFor(1f);
            Assert.Contains("requestRoomRegionCount==0", log.ToString());   // not even its own beacon: none can be sent here
            TestHost.Tap("call DisNetworkPopup.Cancel");
            Assert.False(pair.gameObject.activeInHierarchy);
            Assert.True(CartoonMenuController.instance.vsBotBtn.gameObject.activeInHierarchy);
        }

        [Fact]
        public void NearbyPlay_ABeaconFound_AsksTheServerForTheOldestARRoomAndPlaysThereOnline()
        {
            ToMenu();
            OpenAR("Authorized", "Authorized", bluetooth: "Authorized");
            Engine.RunFor(2f);
            Nm.iBeaconManager.ReceivedBeacons.Add(new Beacon(IBeaconManager.iBeaconUUID, 4321, 65534));   // a device nearby, Oregon
            InArvin("the AR room");
            Assert.Contains("[game server] POST /photon-server/1.0/ar-named-rooms -> 200", log.ToString());
            Assert.Equal("AR_4321_65534", PhotonNetwork.room.Name);
            Assert.False(PhotonNetwork.offlineMode);
            Assert.True(Nm.isLocalMultiPlay);
        }

        // ---- rules ----

        /// <summary>The saved server choice decides which regional service is asked, and that region's digit ends the room code.</summary>
        [Theory]
        [InlineData(-1, "6")]   // nothing saved: Beijing
        [InlineData(0, "6")]
        [InlineData(2, "3")]
        [InlineData(3, "4")]
        [InlineData(4, "5")]
        [InlineData(9, "6")]    // unknown: Beijing
        [InlineData(1, "[3-6]")] // auto: the first region to answer
        public void RoomCode_FiveReadableCharactersAndTheRegionDigit(int state, string digit)
        {
            ToMenu();
            if (state < 0) PlayerPrefs.DeleteKey("SERVER_SELECTION_STATE"); else PlayerPrefs.SetInt("SERVER_SELECTION_STATE", state);
            RoomPopup(null);
            TestHost.RunUntil(() => Lobby != null && Lobby.myPlayer != null, 60, "the lobby");
            Assert.Matches("^[QWERTYUPASDFGHJKLZXCVBNM2-9]{5}" + digit + "$", Lobby.RoomIdTXT.text);
            Assert.Equal(Lobby.RoomIdTXT.text, Nm.fsmMain.FsmVariables.GetFsmString("Room Name").Value);
        }

        /// <summary>A code is routed by its last character: 2 uses the Photon settings' address, 3–6 ask that region, others nothing.</summary>
        [Theory]
        [InlineData("ABCDE2", true)]
        [InlineData("ABCDE6", true)]
        [InlineData("ABCDE7", false)]
        [InlineData("ABCDEF", false)]
        public void JoinByCode_TheLastCharacterRoutesTheLookUp(string code, bool joins)
        {
            ToMenu();
            RoomPopup(code);
            Engine.RunFor(5f);
            Assert.Equal(joins, PhotonNetwork.room != null);
            if (joins) Assert.Equal(code, PhotonNetwork.room.Name);
            else Assert.Equal("SelectIP", Nm.fsmConnect.ActiveStateName);   // waits with no server chosen
            if (code.EndsWith("2")) Assert.Equal(PhotonNetwork.PhotonServerSettings.ServerAddress, Conn("SelectedIP"));
        }

        [Fact]
        public void JoinByCode_AnEmptyCodeKeepsThePopupOpenWithTheError()
        {
            ToMenu();
            RoomPopup("");
            var popup = Find<InputGameCodePopup>();
            Assert.True(popup.ErrorMsg.activeSelf);
            Assert.Null(PhotonNetwork.room);
        }

        /// <summary>In auto mode every region is asked; only the first reply that succeeds reaches the callback.</summary>
        [Fact]
        public void SelectRegion_TheFirstSuccessfulReplyIsKept()
        {
            var go = new GameObject("nm");
            go.SetActive(false);   // no Awake: only the reply handlers are used
            var nm = go.AddComponent<NetworkManager>();
            var got = new List<string>();
            var pass = new Dictionary<string, object> {
                { "callback", (NetworkManager.OnSelectRegionDelegate)((r, d) => got.Add(r + " " + d)) }, { "selected", false } };
            void Reply(string region, bool ok, string domain) => typeof(NetworkManager)
                .GetMethod("OnReceive" + region + "Ip", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(nm, new object[] { ok, ok ? JsonMapper.ToObject("{\"domain\":\"" + domain + "\"}") : null, pass });
            Reply("Oregon", false, null);
            Reply("Ireland", true, "eu.photon");
            Reply("Singapore", true, "sg.photon");
            Reply("Beijing", true, "cn.photon");
            Assert.Equal(new[] { "Ireland eu.photon" }, got);
        }

        /// <summary>UserManager.JudgeRegion: (id − 10000) mod 16 picks the REST shard; remainders over 3 fall back to Oregon.</summary>
        [Theory]
        [InlineData("10000", "Oregon")]
        [InlineData("10001", "Singapore")]
        [InlineData("10018", "Ireland")]
        [InlineData("10019", "Beijing")]
        [InlineData("10020", "Oregon")]
        public void Shard_FromTheUserId(string userId, string shard)
        {
            ToMenu();
            UserDao.Instance.UserInfo = JsonMapper.ToObject("{\"user_id\":\"" + userId + "\"}");
            UserManager.Instance.JudgeRegion();
            Assert.Same(typeof(RestApi.RestApi).GetField(shard + "Instance").GetValue(null), RestApi.RestApi.Instance);
        }

        /// <summary>LocalMultiPlayPair: one request per region, the names grouped by the minor's last digit (2 and 3 Singapore, 4 Oregon, 5 Ireland, 6 Beijing; others dropped).</summary>
        [Fact]
        public void NearbyPlay_GroupsTheBeaconsByTheMinorsLastDigit()
        {
            ToMenu();
            OpenAR("Authorized", "Authorized", bluetooth: "Authorized");
            foreach (var minor in new[] { 12, 13, 24, 27, 36 }) Nm.iBeaconManager.ReceivedBeacons.Add(new Beacon(IBeaconManager.iBeaconUUID, 7, minor));
            Engine.RunFor(6.5f);
            var bodies = Regex.Matches(log.ToString(), "RequestRoomName bodyStr (.*)").Select(m => m.Groups[1].Value.Trim()).ToList();
            Assert.Equal(new[] { "{\"room_names\":[\"AR_7_12\",\"AR_7_13\"]}", "{\"room_names\":[\"AR_7_24\"]}", "{\"room_names\":[\"AR_7_36\"]}" }, bodies);
        }

        /// <summary>LocalMultiPlayPair: the room is chosen once every region has answered, the oldest of all; every region failing gets the disconnect alert.</summary>
        [Fact]
        public void NearbyPlay_TheOldestRoomOfAllRepliesOnceEveryRegionAnswered()
        {
            ToMenu();
            var pair = CartoonMenuController.instance.arMenu.localMultiPlayPair;
            void Set(string field, int v) => typeof(LocalMultiPlayPair).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pair, v);
            void Reply(string room, long time) => typeof(LocalMultiPlayPair).GetMethod("OnReceiveRoomName", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pair,
                new object[] { room != null, room == null ? null : JsonMapper.ToObject("{\"room_name\":\"" + room + "\",\"create_time\":" + time + "}"), null });

            Set("requestRoomRegionCount", 1);
            Set("networkErrorCount", 1);
            Reply(null, 0);
            Assert.NotNull(Find<DisNetworkPopup>());

            Set("requestRoomRegionCount", 3);
            Reply("AR_1_13", 300);
            Reply(null, 0);
            Assert.Null(CartoonMenuController.sRoomName);
            Reply("AR_2_24", 100);
            Assert.Equal("AR_2_24", CartoonMenuController.sRoomName);
            Assert.Equal("AR_2_24", Nm.fsmMain.FsmVariables.GetFsmString("Room Name").Value);
        }

        /// <summary>The last room's players (CreateRoomManager) show greyed after the live ones; one who joins again takes a live cell.</summary>
        [Fact]
        public void Lobby_ThePreviousRoomsPlayersShowGreyedUntilTheyRejoin()
        {
            ToMenu();
            CreateRoomManager.instance.UpdateCreateRoomPlayerList(new List<CreateRoomController.CreateRoomPlayer> {
                new CreateRoomController.CreateRoomPlayer { userId = "20001", name = "Ann", nickName = "Annie", iconUrl = "" },
                new CreateRoomController.CreateRoomPlayer { userId = UserDao.Instance.UserId, name = "me", nickName = "old me", iconUrl = "" } });
            ToLobby();
            var cells = Cells();
            Assert.Equal(2, cells.Length);
            Assert.Equal(CartoonMenuController.sName, cells[0].NickName.text);
            Assert.Equal("Annie", cells[1].NickName.text);
            Assert.Equal(Color.gray, cells[1].GetComponent<Image>().color);
            Assert.Equal(2 * 112 + 15, Lobby.ScrollViewContent.GetComponent<RectTransform>().sizeDelta.y);   // two cells and "+": two rows
            Assert.Empty(CreateRoomManager.instance.lastPlayers);
        }
    }
}
