/*
 * Builds the popups managers and every popup prefab they hold, registering each builder with
 * Builders by name so the prefab is made when it is asked for. Each popup starts from Root, which
 * adds the popup component, a "Background" image and any named buttons. The per-popup builders
 * then add the texts, images and child objects that the component's fields point at. Reg passes
 * each built popup through Placeholders.Fill, so serialized fields a builder leaves null still get
 * blank values. The manager builders look each popup up by the names Register uses, so renaming a
 * popup means changing it in both places.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The popups managers (NetworkManagerCreator swaps them by theme: "PopupsManager" for the global and the
    /// not-yet-known theme, "PopupsManager_spring" for the spring one) and every popup prefab they hold, each an
    /// object with the popup's own component and the children, texts and buttons its code reads. PopupsManager
    /// instantiates a popup under itself for each opening. A copy made by Instantiate has no button listeners
    /// (as in Unity, where the inspector wires them), so a player's tap is `call Popup.Method`, e.g.
    /// `call RegionPopup.SwitchState 3`, `type NameField Ann`, `call YourNamePopup.YNConfirm`.
    /// Static labels are plain text; the texts the code sets or translates come from the code.
    /// </summary>
    public static class Popups
    {
        /// <summary>
        /// Both names register the same builder; the two prefabs differ only in the name of the
        /// root object.
        /// </summary>
        public const string Manager = "PopupsManager", ManagerSpring = "PopupsManager_spring";

        /// <summary>
        /// Registers two manager prefabs directly and twenty popup prefabs through Reg, one for
        /// each popup field that BuildManager sets.
        /// </summary>
        public static void Register()
        {
            // Managers bypass Placeholders.Fill, so only the fields set in BuildManager are given
            // values.
            Builders.RegisterPrefab(Manager, () => BuildManager(Manager));
            Builders.RegisterPrefab(ManagerSpring, () => BuildManager(ManagerSpring));
            // The two flags choose the extra parts: OneAlertPopup gets a Description but only an
            // OK button, AlertPopup gets both a Description and a Cancel button, and
            // OneAlertTitlePopup gets neither.
            Reg("OneAlertPopup", () => Alert<AlertPopup>("OneAlertPopup", true, false));
            Reg("AlertPopup", () => Alert<AlertPopup>("AlertPopup", true, true));
            Reg("OneAlertTitlePopup", () => Alert<AlertTitlePopup>("OneAlertTitlePopup", false, false));
            Reg("AlertBtnTxtPopup", BuildAlertBtnTxt);
            Reg("LoadingPopup", BuildLoading);
            Reg("DisNetworkPopup", BuildDisNetwork);
            Reg("RegionPopup", BuildRegion);
            Reg("GuideVideoPopup", () => Simple<GuideVideoPopup>("GuideVideoPopup"));
            Reg("LanguagePopup", BuildLanguage);
            Reg("BoardPopup", BuildBoard);
            Reg("GameOverDoubleCoinsPopup", () => Simple<GameOverDoubleCoinsPopup>("GameOverDoubleCoinsPopup", "AdsBtn", "CloseBtn"));
            Reg("PurchasePopup", BuildPurchase);
            Reg("PurchaseTilePopup", () => Simple<PurchaseTilePopup>("PurchaseTilePopup"));
            Reg("PurchaseSyrupPopup", () => Simple<PurchaseSyrupPopup>("PurchaseSyrupPopup"));
            Reg("PurchaseCrownPopup", () => Simple<PurchaseCrownPopup>("PurchaseCrownPopup"));
            Reg("BuySuccessPopup", BuildBuySuccess);
            Reg("SettingPopup", BuildSetting);
            Reg("InputGameCodePopup", BuildInputGameCode);
            Reg("MainlandLoginPopup", () => Simple<MainlandLoginPopup>("MainlandLoginPopup"));
            Reg("YourNamePopup", BuildYourName);
        }

        /// <summary>
        /// Fill runs after the builder and touches only fields that are still null, so every object
        /// a builder assigns is kept.
        /// </summary>
        static void Reg(string name, Func<GameObject> build) { Builders.RegisterPrefab(name, () => Placeholders.Fill(build())); }

        /// <summary>
        /// Returns the popup component of the registered prefab, which is the reference
        /// PopupsManager instantiates a copy from on each opening.
        /// </summary>
        static T P<T>(string name) where T : Component { return Builders.Prefab(name).GetComponent<T>(); }

        static GameObject BuildManager(string name)
        {
            var go = Ui.Obj(name, null, typeof(RectTransform), typeof(Canvas));
            // A sorting order of 100 draws the popups' canvas above canvases with a lower order.
            go.GetComponent<Canvas>().sortingOrder = 100;
            var m = go.AddComponent<PopupsManager>();
            m.oneAlertPopup = P<AlertPopup>("OneAlertPopup");
            m.alertPopup = P<AlertPopup>("AlertPopup");
            m.oneAlertTitlePopup = P<AlertTitlePopup>("OneAlertTitlePopup");
            m.alertBtnTxtPopup = P<AlertBtnTxtPopup>("AlertBtnTxtPopup");
            m.loadingPopup = P<LoadingPopup>("LoadingPopup");
            m.disNetworkPopup = P<DisNetworkPopup>("DisNetworkPopup");
            m.regionPopup = P<RegionPopup>("RegionPopup");
            m.guideVideoPopup = P<GuideVideoPopup>("GuideVideoPopup");
            m.languagePopup = P<LanguagePopup>("LanguagePopup");
            m.boardPopup = P<BoardPopup>("BoardPopup");
            m.gameOverDoubleCoinsPopup = P<GameOverDoubleCoinsPopup>("GameOverDoubleCoinsPopup");
            m.purchasePopup = P<PurchasePopup>("PurchasePopup");
            m.purchaseTilePopup = P<PurchaseTilePopup>("PurchaseTilePopup");
            m.purchaseSyrupPopup = P<PurchaseSyrupPopup>("PurchaseSyrupPopup");
            m.purchaseCrownPopup = P<PurchaseCrownPopup>("PurchaseCrownPopup");
            m.buySuccessPopup = P<BuySuccessPopup>("BuySuccessPopup");
            m.settingPopup = P<SettingPopup>("SettingPopup");
            m.inputGameCodePopup = P<InputGameCodePopup>("InputGameCodePopup");
            m.mainlandLoginPopup = P<MainlandLoginPopup>("MainlandLoginPopup");
            m.yourNamePopup = P<YourNamePopup>("YourNamePopup");
            return go;
        }

        /// <summary>The popup's root (its component) with the dimmed "Background" and the buttons named.</summary>
        static T Root<T>(string name, params string[] buttons) where T : Popup
        {
            var go = Ui.Obj(name, null, typeof(RectTransform));
            var p = go.AddComponent<T>();
            p.mBackground = Ui.Img("Background", go.transform).gameObject;
            // Each label is the object name with "Btn" removed, so "CreateBtn" shows "Create" and
            // "AdsBtn" shows "Ads"; these buttons are not stored in any field.
            foreach (var b in buttons) Ui.Btn(b, go.transform, b.Replace("Btn", ""));
            return p;
        }

        static GameObject Simple<T>(string name, params string[] buttons) where T : Popup { return Root<T>(name, buttons).gameObject; }

        static GameObject Alert<T>(string name, bool withDesc, bool withCancel) where T : AlertTitlePopup
        {
            var p = Root<T>(name);
            p.Title = Ui.Txt("Title", p.transform, "").gameObject;
            var alert = p as AlertPopup;
            // The cast is null for a plain AlertTitlePopup, so withDesc only has an effect on
            // AlertPopup types.
            if (withDesc && alert != null) alert.Descrioption = Ui.Txt("Description", p.transform, "").gameObject;
            if (withCancel) Ui.Btn("CancelBtn", p.transform, "Cancel");
            Ui.Btn("ConfirmBtn", p.transform, "OK");
            return p.gameObject;
        }

        static GameObject BuildAlertBtnTxt()
        {
            var p = Root<AlertBtnTxtPopup>("AlertBtnTxtPopup");
            p.Title = Ui.Txt("Title", p.transform, "").gameObject;
            p.Descrioption = Ui.Txt("Description", p.transform, "").gameObject;
            // Each button gets a child Text named "Text", kept as cancelText or confirmText, so
            // the popup's code can replace the default button label.
            p.cancelText = Ui.Txt("Text", Ui.Btn("CancelBtn", p.transform).transform, "");
            p.confirmText = Ui.Txt("Text", Ui.Btn("ConfirmBtn", p.transform).transform, "");
            return p.gameObject;
        }

        static GameObject BuildLoading()
        {
            var p = Root<LoadingPopup>("LoadingPopup");
            // This image is separate from the "Background" that Root adds: Root's image goes to
            // mBackground, and this one goes to background.
            p.background = Ui.Img("LoadingBackground", p.transform).gameObject;
            p.Title = Ui.Txt("Title", p.transform, "").gameObject;
            p.Descrioption = Ui.Txt("Description", p.transform, "").gameObject;
            p.loadingBar = Ui.Img("LoadingBar", p.transform).gameObject;
            return p.gameObject;
        }

        static GameObject BuildDisNetwork()
        {
            var p = Root<DisNetworkPopup>("DisNetworkPopup", "CancelBtn", "ConfirmBtn");
            // Unlike the other titles, this one carries an I18NText component, which works from
            // the key text set here.
            Ui.Txt("Title", p.transform, "^MSG_NET_ERR").gameObject.AddComponent<Honeti.I18NText>();
            return p.gameObject;
        }

        /// <summary>The five servers, each button calling SwitchState with its PlayerPrefs state (0 Beijing ... 4 Ireland).</summary>
        static GameObject BuildRegion()
        {
            var p = Root<RegionPopup>("RegionPopup");
            Ui.Txt("Title", p.transform, "Choose your region");
            p.CloseBtn = Ui.Btn("CloseBtn", p.transform, "X").gameObject;
            // Index i sets both the object name ("Region2Btn") and the slot in mBtns, so the
            // button order must stay in step with the states SwitchState expects.
            string[] regions = { "China", "Auto", "Asia", "U.S.", "Europe" };
            p.mBtns = new Button[regions.Length];
            for (int i = 0; i < regions.Length; i++)
            {
                p.mBtns[i] = Ui.Btn("Region" + i + "Btn", p.transform, regions[i]);
                // Buttons are stacked 60 apart from y = 120 downward, so button 0 sits at 120,
                // button 2 at 0 and button 4 at −120, centred on the popup.
                p.mBtns[i].transform.localPosition = new Vector3(0, 120 - 60 * i, 0);
            }
            return p.gameObject;
        }

        static GameObject BuildLanguage()
        {
            var p = Root<LanguagePopup>("LanguagePopup", "CloseBtn");
            var list = Ui.Obj("LanguageList", p.transform, typeof(RectTransform)).AddComponent<LoopVerticalScrollRect>();
            list.content = (RectTransform)Ui.Obj("Content", list.transform, typeof(RectTransform)).transform;
            // The list builds its cells from the language cell prefab registered by MenuScene,
            // keeping a pool of five.
            list.prefabSource = new LoopScrollPrefabSource { prefabName = MenuScene.LanguageCell, poolSize = 5 };
            p.mLoopScrollRect = list;
            return p.gameObject;
        }

        static GameObject BuildBoard()
        {
            var p = Root<BoardPopup>("BoardPopup", "CloseBtn");
            p.mScaleGO = Ui.Obj("Scale", p.transform, typeof(RectTransform));
            var s = p.mScaleGO.transform;
            p.MainTitle = Ui.Txt("MainTitle", s, "");
            p.TxtObj = Ui.Obj("TxtObj", s, typeof(RectTransform));
            p.SubTxtTitle = Ui.Txt("SubTxtTitle", p.TxtObj.transform, "");
            p.ContentHeightView = Ui.Obj("ContentHeightView", p.TxtObj.transform, typeof(RectTransform));
            ((RectTransform)p.ContentHeightView.transform).sizeDelta = new Vector2(560, 300);
            p.ContentTxt = Ui.Txt("ContentTxt", p.ContentHeightView.transform, "");
            p.ContentTxt.rectTransform.sizeDelta = new Vector2(540, 0);
            p.ImgObj = Ui.Obj("ImgObj", s, typeof(RectTransform));
            p.SubImgTitle = Ui.Txt("SubImgTitle", p.ImgObj.transform, "");
            // The main image is a Button's image, so the picture both shows the content and takes
            // taps.
            p.mainImg = Ui.Btn("MainImg", p.ImgObj.transform).image;
            return p.gameObject;
        }

        static GameObject BuildPurchase()
        {
            var p = Root<PurchasePopup>("PurchasePopup");
            p.imagePanel = Ui.Obj("ImagePanel", p.transform, typeof(RectTransform));
            // The SkinRotate graph starts in "idle". The rotate-start event moves it from any
            // state to "stop", and this transition runs no action.
            var fsm = p.imagePanel.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "SkinRotate";
            fsm.SetState("idle");
            fsm.AddTransition("*", "PurchaseSkinPopup.SKIN_ROTATE_START", "stop");
            return p.gameObject;
        }

        static GameObject BuildBuySuccess()
        {
            var p = Root<BuySuccessPopup>("BuySuccessPopup");
            // Only the title is a text. "Desc" and "Item" are empty RectTransform objects, and
            // both close buttons read "OK".
            p.title = Ui.Txt("Title", p.transform, "").gameObject;
            p.desc = Ui.Obj("Desc", p.transform, typeof(RectTransform));
            p.item = Ui.Obj("Item", p.transform, typeof(RectTransform));
            p.closeButton = Ui.Btn("CloseBtn", p.transform, "OK").gameObject;
            p.closeButton1 = Ui.Btn("CloseBtn1", p.transform, "OK").gameObject;
            return p.gameObject;
        }

        static GameObject BuildSetting()
        {
            var p = Root<SettingPopup>("SettingPopup", "FeedbackBtn", "CloseBtn");
            // Every labelled setting button gets a ButtonClickTriggerListener. Sound and music
            // each get two buttons, one labelled off ("T") and one labelled on ("TCheck").
            Func<string, string, Button> btn = (name, label) =>
            {
                var b = Ui.Btn(name, p.transform, label);
                b.gameObject.AddComponent<ButtonClickTriggerListener>();
                return b;
            };
            p.SoundT = btn("SoundT", "Sound: off");
            p.SoundTCheck = btn("SoundTCheck", "Sound: on");
            p.MusicT = btn("MusicT", "Music: off");
            p.MusicTCheck = btn("MusicTCheck", "Music: on");
            p.LangBtn = btn("LangBtn", "Language");
            p.MainBtn = btn("MainBtn", "Home");
            // The region button has no label. Its text and image come from
            // ServerStateBtnController, which shares the same Text and Image objects with the
            // popup's serverText and serverImg fields.
            p.RegionBtn = Ui.Btn("RegionBtn", p.transform);
            p.RegionBtn.gameObject.AddComponent<ButtonClickTriggerListener>();
            // Unity rejects a tag that is not defined in the project, so "ServerStateBtn" must
            // exist in its tag list.
            p.RegionBtn.gameObject.tag = "ServerStateBtn";
            var server = p.RegionBtn.gameObject.AddComponent<ServerStateBtnController>();
            server.btnText = p.serverText = Ui.Txt("ServerText", p.RegionBtn.transform, "");
            server.btnImage = p.serverImg = Ui.Img("ServerImg", p.RegionBtn.transform);
            p.GuideBtn = btn("GuideBtn", "Guide");
            p.RestoreBtn = btn("RestoreBtn", "Restore");
            p.ReplayKitBtn = btn("ReplayKitBtn", "Replay");
            p.UserId = Ui.Txt("UserId", p.transform, "");
            return p.gameObject;
        }

        static GameObject BuildInputGameCode()
        {
            var p = Root<InputGameCodePopup>("InputGameCodePopup", "CreateBtn", "JoinBtn", "CloseBtn");
            // The code field is a single object holding an Image and an InputField; no text child
            // is created for it here.
            p.RoomCodeField = Ui.Obj("RoomCodeField", p.transform, typeof(Image), typeof(InputField));
            p.ErrorMsg = Ui.Txt("ErrorMsg", p.transform, "").gameObject;
            return p.gameObject;
        }

        /// <summary>NameField is the field's Text, which YNConfirm reads (`type NameField ...` types into it).</summary>
        static GameObject BuildYourName()
        {
            var p = Root<YourNamePopup>("YourNamePopup", "ConfirmBtn");
            Ui.Txt("Title", p.transform, "Your nickname");
            // The Text is nested under an Image named "NameInput" rather than an InputField, so
            // nothing edits it except typing into it or code that sets it.
            p.NameField = Ui.Txt("NameField", Ui.Img("NameInput", p.transform).transform, "").gameObject;
            p.ErrorMsg = Ui.Txt("ErrorMsg", p.transform, "").gameObject;
            return p.gameObject;
        }
    }
}
