using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Start.Ui;

namespace Start
{
    /// <summary>
    /// The main menu scene "CartoonMenu" (LoadingManagerFill / AssetLoader load it additively, NetworkManager
    /// loads it back after a match). Under the root "CartoonMenu" (CartoonMenuController, DayTaskController):
    /// "Main Camera" (tag MainCamera); "Canvas" (CartoonMenuCanvasUIController and the FSM of the menu's
    /// move in/out) with the CanvasGroup "Main" holding vsBotBtn, the coin (tag ui_coin) and gem texts, the
    /// model (My2DModelController), "Crown" (OpenTreasureController) and the free gift; "Canvas_useColor"
    /// (CanvasUseItemController, its FSM, the AI difficulty panel); "Canvas_BeginnersGuide"; then the parts of
    /// the store ("Canvas_Skin_Store", StoreBuilder), rooms/AR (RoomsBuilder) and social (SocialBuilder),
    /// built under the root while it is still inactive; they may set CartoonMenuController's fields that point
    /// at their objects (SkinObj, mShareSDK, mFBLoginBtn). The root wakes after Placeholders.
    /// </summary>
    public static class MenuScene
    {
        public const string Name = "CartoonMenu";
        const string ItemPrefab = "UseColorItem";
        /// <summary>The cell prefab of LanguagePopup's list (its LoopScrollRect's prefabSource.prefabName).</summary>
        public const string LanguageCell = "LanguageCell";

        public static void Register()
        {
            Builders.RegisterScene(Name, Build);
            Builders.RegisterPrefab(ItemPrefab, BuildItem);
            // LanguageCell is public because Popups.BuildLanguage names it as the language list's
            // prefabName.
            Builders.RegisterPrefab(LanguageCell, BuildLanguageCell);
        }

        static void Build()
        {
            var root = new GameObject(Name);
            // Built inactive so no component added below wakes before its fields are set; their
            // Awake and OnEnable run only when the root is activated at the end of Build.
            root.SetActive(false);
            var menu = root.AddComponent<CartoonMenuController>();

            var cam = Obj("Main Camera", root.transform, typeof(Camera));
            // StoreBuilder.BuildMenuPart finds this camera by the MainCamera tag to add its Blur,
            // so the tag must be set before that call.
            cam.tag = "MainCamera";

            // The menu canvas and what moves in and out with it.
            var canvasGo = Obj("Canvas", root.transform, typeof(RectTransform), typeof(Canvas));
            menu.canvas = canvasGo.GetComponent<Canvas>();
            var ui = canvasGo.AddComponent<CartoonMenuCanvasUIController>();
            Fsm(canvasGo, "MenuMove", "CartoonMenuMoveOut", "CartoonMenuMoveIn");
            var main = Obj("Main", canvasGo.transform, typeof(RectTransform), typeof(CanvasGroup)).transform;
            menu.vsBotBtn = Btn("vsBotBtn", main, menu.VsBotBtnDidClicked);
            Btn("SettingBtn", main, () => PopupsManager.Instance.OpenSettingPopup());
            Label(Btn("StoreBtn", main, menu.openStore).transform, "^STORE_SKIN");
            menu.mCoinText = Txt("CoinText", main, "0");
            menu.mCoinText.gameObject.tag = "ui_coin";
            menu.mGemText = Txt("GemText", main, "0");
            menu.modelController = BuildModel(main);
            menu.Crown = BuildCrown(main, root.transform);
            var dayTask = root.AddComponent<DayTaskController>();
            dayTask.mFreeGiftBtn = Btn("FreeGiftBtn", main, dayTask.requireFreeGift);
            dayTask.mCoolTimeText = Txt("FreeGiftCoolTime", main, "");

            BuildUseColor(root.transform);
            menu.mCanvasBeginnersGuide = BuildGuide(root.transform);

            // These run while the root is still inactive and may set fields of
            // CartoonMenuController such as SkinObj, so they follow the menu's own parts.
            StoreBuilder.BuildMenuPart(root);
            RoomsBuilder.BuildMenuPart(root);
            SocialBuilder.BuildMenuPart(root);

            // Must follow StoreBuilder.BuildMenuPart, which sets SkinObj; read before it, the
            // field would still be unassigned.
            ui.SkinStoreCanvas = menu.SkinObj;

            // Placeholders.Fill covers the whole tree, including the store, rooms and social
            // parts, and runs before the root wakes.
            Placeholders.Fill(root);
            root.SetActive(true);
        }

        static My2DModelController BuildModel(Transform parent)
        {
            var go = Obj("My2DModel", parent, typeof(RectTransform));
            var model = go.AddComponent<My2DModelController>();
            model.tileImage = Img("tileImage", go.transform);
            model.tilePattern = Img("tilePattern", go.transform);
            model.ballImage = Img("ballImage", go.transform);
            model.eyeWhiteImage = Img("eyeWhiteImage", go.transform);
            model.eyeAnimationImage = Img("eyeAnimationImage", go.transform);
            return model;
        }

        static GameObject BuildCrown(Transform parent, Transform root)
        {
            var go = Obj("Crown", parent, typeof(RectTransform));
            var crown = go.AddComponent<OpenTreasureController>();
            crown.crown1 = Img("crown1", go.transform);
            crown.crown2 = Img("crown2", go.transform);
            crown.crown3 = Img("crown3", go.transform);
            crown.TreasureBt = Btn("TreasureBt", go.transform, crown.TreasureDidClicked);
            crown.TreasureBtImage = crown.TreasureBt.image;
            crown.OpenBt = Btn("OpenBt", go.transform, crown.OpenDidClicked);
            crown.TimeBt = Btn("TimeBt", go.transform);
            crown.WaitBt = Btn("WaitBt", go.transform, crown.WaitBtDidClicked);
            crown.CdText = Txt("CdText", go.transform, "");
            crown.CDPop = Img("CDPop", go.transform);
            crown.CDCount = Txt("CDCount", crown.CDPop.transform, "");
            // The chest's glow is an effect beside the canvas, so the menu's move events don't reach its FSM.
            var light = Obj("CrownLight", root);
            crown.lightFsm = Fsm(light, "Light", "Start");
            return go;
        }

        static void BuildUseColor(Transform root)
        {
            var go = Obj("Canvas_useColor", root, typeof(RectTransform), typeof(Canvas));
            var c = go.AddComponent<CanvasUseItemController>();
            c.canvas = go.GetComponent<Canvas>();
            // Sorting orders here: this canvas -4, the store -3, "Canvas" 0 by default, the guide
            // 50, the popups managers 100. The colour picker therefore draws beneath the menu
            // canvas.
            c.canvas.sortingOrder = -4;
            c.mainImageFsm = Fsm(go, "UseColorMove", "CanvasUserColorMoveIn", "CanvasUserColorMoveOut");
            c.coin = Txt("UseColorCoin", go.transform, "0");
            c.gem = Txt("UseColorGem", go.transform, "0");
            c.useColor_Title = Obj("useColor_Title", go.transform, typeof(RectTransform));
            c.useColor_ScrollView = Obj("useColor_ScrollView", go.transform, typeof(RectTransform));
            c.mScrollRect = c.useColor_ScrollView.AddComponent<ScrollRect>();
            c.ScrollViewContent = Obj("Content", c.useColor_ScrollView.transform, typeof(RectTransform));
            c.useColor_ScrollView.transform.localPosition = new Vector3(-300, 0, 0);
            c.ItemPrefab = Builders.Prefab(ItemPrefab);
            c.useColor_PlayBt = Obj("useColor_PlayBt", go.transform, typeof(RectTransform));
            c.useColor_PlayBt.transform.localPosition = new Vector3(0, -260, 0);
            c.PlayBt = Btn("PlayBt", c.useColor_PlayBt.transform, c.PlayDidClicked);
            c.ItemPrice = Txt("ItemPrice", c.PlayBt.transform, "");
            c.useColor_UseItem = Obj("useColor_UseItem", go.transform, typeof(RectTransform));
            c.useColor_UseItem.transform.localPosition = new Vector3(-200, 0, 0);
            c.currentColorName = Txt("currentColorName", c.useColor_UseItem.transform, "");
            c.currentColorImage = Img("currentColorImage", c.useColor_UseItem.transform);
            c.currentColorBG = Img("currentColorBG", c.useColor_UseItem.transform);
            c.SkillImage = Img("SkillImage", go.transform);
            c.SkillName = Txt("SkillName", go.transform, "");
            c.SkillDesc = Txt("SkillDesc", go.transform, "");

            c.AIDifficultyPannel = Obj("AIDifficultyPannel", go.transform, typeof(RectTransform));
            // The difficulty panel starts hidden.
            c.AIDifficultyPannel.SetActive(false);
            var d = c.AIDifficultyPannel.AddComponent<SelectedDifficultyUIController>();
            var levels = new Button[4];
            for (int i = 0; i < 4; i++)
            {
                // A copy per pass: a for loop's i is one variable shared by every pass, so a
                // lambda capturing i would make every button call SelectLevel(5) once the loop
                // ends.
                int level = i + 1;
                levels[i] = Btn("buttonLv" + level, c.AIDifficultyPannel.transform, () => d.SelectLevel(level));
                // Buttons 160 apart, centred on 0: x = -240, -80, 80, 240.
                levels[i].transform.localPosition = new Vector3(-240 + 160 * i, 0, 0);
            }
            d.buttonLv1 = levels[0]; d.buttonLv2 = levels[1]; d.buttonLv3 = levels[2]; d.buttonLv4 = levels[3];
        }

        /// <summary>One tile of the colour picker (CanvasUseItemController.ItemPrefab).</summary>
        static GameObject BuildItem()
        {
            var go = new GameObject(ItemPrefab, typeof(RectTransform), typeof(Image), typeof(Button));
            var ic = go.AddComponent<ItemController>();
            ic.ItemBgImageUI = go.GetComponent<Image>();
            // Both fields hold the same Image, the root's own.
            ic.itemBG = ic.ItemBgImageUI;
            ic.ItemImageUI = Img("ItemImageUI", go.transform);
            ic.FlagImageUI = Img("FlagImageUI", go.transform);
            ic.NumGrayImage = Img("NumGrayImage", go.transform);
            ic.NumGreenImage = Img("NumGreenImage", go.transform);
            ic.SkillImage = Img("SkillImage", go.transform);
            ic.ItemCountUI = Txt("ItemCountUI", go.transform, "");
            // Items are built on their own, not under the scene root, so they fill their own
            // placeholders.
            Placeholders.Fill(go);
            return go;
        }

        static GameObject BuildLanguageCell()
        {
            var go = new GameObject(LanguageCell, typeof(RectTransform), typeof(Image), typeof(Button));
            go.AddComponent<ScrollLangIndexCallback>().mLangText = Txt("mLangText", go.transform, "");
            return go;
        }

        static CanvasBeginnersGuide BuildGuide(Transform root)
        {
            var go = Obj("Canvas_BeginnersGuide", root, typeof(RectTransform), typeof(Canvas));
            // 50 puts the guide above the menu (0) and the store (-3), and beneath the popups
            // managers (100).
            go.GetComponent<Canvas>().sortingOrder = 50;
            var g = go.AddComponent<CanvasBeginnersGuide>();
            g.container = Obj("container", go.transform, typeof(RectTransform));
            g.lefthand = Hand("lefthand", go.transform);
            g.righthand = Hand("righthand", go.transform);
            return g;
        }

        static GameObject Hand(string name, Transform parent)
        {
            var go = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(HandSwiching));
            ((RectTransform)go.transform).sizeDelta = new Vector2(80, 100);
            Txt("Hand", go.transform, "(pointing hand)");
            // Both hands start hidden.
            go.SetActive(false);
            return go;
        }

        // Building blocks ------------------------------------------------------------------------


        /// <summary>A label whose "^KEY" text I18N translates.</summary>
        static void Label(Transform parent, string key)
        {
            // The text starts as the key itself; I18NText replaces it with the translation.
            Txt("Text", parent, key).gameObject.AddComponent<Honeti.I18NText>();
        }

        static Button Btn(string name, Transform parent, UnityAction onClick = null) { return Ui.Btn(name, parent, null, onClick, true); }

        /// <summary>An FSM whose events (the code's names) each lead to a state of the same name.</summary>
        static PlayMakerFSM Fsm(GameObject go, string fsmName, params string[] events)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = fsmName;
            // Every transition starts from "*", and each target state has the event's own name, so
            // sending "CartoonMenuMoveIn" ends in state "CartoonMenuMoveIn".
            foreach (var e in events) fsm.AddTransition("*", e, e);
            return fsm;
        }
    }
}
