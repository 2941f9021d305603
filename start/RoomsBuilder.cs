using System;
using System.Reflection;
using Store;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Start.Ui;

namespace Start
{
    /// <summary>
    /// The objects of the friends room, online play, the host hand-over and AR/nearby play.
    /// Menu (BuildMenuPart): "RoomBtn" (PopupsManager.OpenInputGameCodePopup: join by code or create a room) and
    /// "ARBtn" (CartoonMenuController.OpenARMenu) on the menu's "Main"; "ARMenu" (inactive: the camera, Bluetooth and
    /// location rows with their ARPermissionButtonControllers, "buttonGoOn", "buttonBack") and "LocalMultiPlayPair"
    /// (inactive: the 6 s count down and the status line) under the menu's "Canvas"; both hide "Main" while open.
    /// Arvin (BuildArvinPart): "Canvas_CreateRoom" (inactive until GameController shows the lobby): CreateRoomController,
    /// CreateRoomCanvasUIController, the player grid's "Content", the room code, the player count, the nickname field,
    /// the lobby's model, and the buttons; the grid's cells are the prefabs "CreateRoomPlayer" and "CreateRoomAdd";
    /// its colour picker is the menu's "Canvas_useColor" (GameController.Canvas_UseItem).
    /// Also "ARKitManager" (inactive), which an AR match shows instead of the loading screen, and "MapStone"
    /// (MapStoneController), which it hides.
    /// NetworkManager prefab (BuildNetworkManagerPart): PingLogic beside NetworkManager (it sends through that
    /// PhotonView, id 10) and an "IBeaconManager" child that NetworkManager and LocalMultiPlayPair reach through
    /// NetworkManager.iBeaconManager (NetworkManagerCreator makes its iBeacon object only on an iPhone).
    /// </summary>
    public static class RoomsBuilder
    {
        public const string PlayerCell = "CreateRoomPlayer";
        public const string AddCell = "CreateRoomAdd";

        public static void BuildMenuPart(GameObject menuRoot)
        {
            var menu = menuRoot.GetComponentInChildren<CartoonMenuController>(true);
            var canvas = menuRoot.transform.Find("Canvas") ?? menuRoot.transform;
            var main = canvas.Find("Main") ?? canvas;
            Btn("RoomBtn", main, () => PopupsManager.Instance.OpenInputGameCodePopup());
            Btn("ARBtn", main, menu.OpenARMenu);

            var arGo = Obj("ARMenu", canvas, typeof(RectTransform));
            arGo.SetActive(false);
            var ar = arGo.AddComponent<ARMenu>();
            ar.cartoonMenuController = menu;
            ar.obj1 = main.gameObject;
            ar.textCameraStatus = Txt("textCameraStatus", arGo.transform);
            ar.textBluetoothStatus = Txt("textBluetoothStatus", arGo.transform);
            ar.textLocationStatus = Txt("textLocationStatus", arGo.transform);
            ar.cameraBtnController = Permission("Camera", arGo.transform, ar.OnButtonCamera);
            ar.blueBtnController = Permission("Bluetooth", arGo.transform, ar.OnButtonBluetooth);
            ar.locationBtnController = Permission("Location", arGo.transform, ar.OnButtonLocation);
            ar.buttonGoOn = Btn("buttonGoOn", arGo.transform, ar.OnButtonGoOn);
            Btn("buttonBack", arGo.transform, ar.OnButtonBack);

            var pairGo = Obj("LocalMultiPlayPair", canvas, typeof(RectTransform));
            pairGo.SetActive(false);
            var pair = pairGo.AddComponent<LocalMultiPlayPair>();
            pair.obj1 = main.gameObject;
            pair.textCountDown = Txt("textCountDown", pairGo.transform);
            pair.textStatus = Txt("textStatus", pairGo.transform);
            Obj("ScanGuide", pairGo.transform, typeof(RectTransform), typeof(Image), typeof(ARScanGuide));
            ar.localMultiPlayPair = pair;
            menu.arMenu = ar;
        }

        public static void BuildArvinPart(GameObject arvinRoot)
        {
            Builders.RegisterPrefab(PlayerCell, BuildPlayerCell);
            Builders.RegisterPrefab(AddCell, BuildAddCell);

            var go = Obj("Canvas_CreateRoom", arvinRoot.transform, typeof(RectTransform), typeof(Canvas));
            go.SetActive(false);
            var ui = go.AddComponent<CreateRoomCanvasUIController>();
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "CreateRoomMove";
            foreach (var e in new[] { "CartoonMenuMoveOut", "CartoonMenuMoveIn" }) fsm.AddTransition("*", e, e);

            var c = go.AddComponent<CreateRoomController>();
            var scroll = Obj("ScrollView", go.transform, typeof(RectTransform), typeof(ScrollRect));
            c.ScrollViewContent = Obj("Content", scroll.transform, typeof(RectTransform));
            c.CreateRoomPlayerPrefab = c.CreateRoomPlayerPrefab_global = Builders.Prefab(PlayerCell);
            c.CreateRoomAddPrefab = c.CreateRoomAddPrefab_global = Builders.Prefab(AddCell);
            c.RoomNameTXT = Txt("RoomNameTXT", go.transform);
            c.RoomIdTXT = Txt("RoomIdTXT", go.transform);
            c.NickTF = Obj("NickTF", go.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
            c.PlayBt = Btn("PlayBt", go.transform, c.StartBtDidClicked);
            c.SkinImg = Obj("SkinImg", go.transform, typeof(Image)).GetComponent<Image>();
            Btn("SkinBt", go.transform, c.SkinBtDidClicked);
            Btn("ItemBt", go.transform, c.ItemBtDidClicked);
            Btn("CopyBt", go.transform, c.CopyBtDidClicked);
            Btn("ShareBt", go.transform, c.OnShare);
            Btn("ExitBt", go.transform, c.ExitBtDidClicked);

            var model = Obj("My2DModel", go.transform, typeof(RectTransform)).AddComponent<My2DModelController>();
            model.tileImage = Img("tileImage", model.transform);
            model.tilePattern = Img("tilePattern", model.transform);
            model.ballImage = Img("ballImage", model.transform);
            model.eyeWhiteImage = Img("eyeWhiteImage", model.transform);
            model.eyeAnimationImage = Img("eyeAnimationImage", model.transform);
            c.modelController = model;

            // The lobby's skin button opens the match scene's store (StoreBuilder's "Canvas_Skin_Store").
            var store = arvinRoot.GetComponentInChildren<StoreSkinController>(true);
            if (store != null) c.SkinObj = ui.SkinStoreCanvas = store.gameObject;

            // AR mode's holder, shown when an AR match starts loading (the ARKit plane search itself is absent here).
            var arKit = Obj("ARKitManager", arvinRoot.transform);
            arKit.SetActive(false);
            // The stone under the board, which an AR match hides (GameController.Start).
            Obj("MapStone", arvinRoot.transform, typeof(MeshRenderer), typeof(MapStoneController));

            var gc = arvinRoot.GetComponentInChildren<GameController>(true);
            if (gc == null) return;
            gc.Canvas_CreateRoom = go;
            // The lobby's colour picker (CreateRoomController.ItemBtDidClicked): the menu's "Canvas_useColor", built again here.
            typeof(MenuScene).GetMethod("BuildUseColor", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { arvinRoot.transform });
            gc.Canvas_UseItem = arvinRoot.transform.Find("Canvas_useColor").gameObject;
            gc.arKitManager = arKit.AddComponent<ARKitManager>();
        }

        public static void BuildNetworkManagerPart(GameObject networkManager)
        {
            var nm = networkManager.GetComponent<NetworkManager>();
            networkManager.AddComponent<PingLogic>();
            var beacon = Obj("IBeaconManager", networkManager.transform).AddComponent<IBeaconManager>();
            beacon.networkManager = nm;
            nm.iBeaconManager = beacon;
        }

        /// <summary>One player of the lobby's grid: owner crown, account name, nickname, avatar, colour.</summary>
        static GameObject BuildPlayerCell()
        {
            var go = new GameObject(PlayerCell, typeof(RectTransform), typeof(Image));
            var p = go.AddComponent<CreateRoomPlayerUIController>();
            p.OwnerImage = Img("OwnerImage", go.transform);
            p.OwnerImage.gameObject.SetActive(false);
            p.UserName = Txt("UserName", go.transform);
            p.NickName = Txt("NickName", go.transform);
            p.IconImage = Img("IconImage", go.transform);
            p.ColorImage = Img("ColorImage", go.transform);
            return go;
        }

        /// <summary>The "+" cell after the players: invites (CreateRoomController wires it to CopyBtDidClicked).</summary>
        static GameObject BuildAddCell()
        {
            var go = new GameObject(AddCell, typeof(RectTransform), typeof(Image));
            go.AddComponent<CreateRoomAddUIController>().AddBtn = Btn("AddBtn", go.transform, null);
            return go;
        }

        static ARPermissionButtonController Permission(string name, Transform parent, UnityAction onClick)
        {
            var go = Obj(name + "Permission", parent, typeof(RectTransform));
            var p = go.AddComponent<ARPermissionButtonController>();
            p.mBigButton = Btn(name + "BigButton", go.transform, onClick);
            p.mEnableButtonObj = Btn(name + "EnableButton", go.transform, onClick).gameObject;
            p.mFlagObj = Img(name + "Flag", go.transform).gameObject;
            return p;
        }

        static Button Btn(string name, Transform parent, UnityAction onClick) { return Ui.Btn(name, parent, null, onClick); }
    }
}
