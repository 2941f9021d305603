/*
 * Builds the store canvas, its list cells, and the chests with their reward card, all as objects
 * made in code. Register gives Builders one builder per cell, the card and each chest, keyed by
 * name. BuildMenuPart and BuildArvinPart each build a "Canvas_Skin_Store" under their scene's root
 * and pass it to that scene's controller. The store's four lists name their cell prefab only by
 * string, through prefabSource, so the constants below link the lists to the registered cells.
 * Cell fields shared by several callback types are set by name through reflection.
 */
using System;
using Store;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static Start.Ui;

namespace Start
{
    /// <summary>
    /// The store and the chests. BuildMenuPart (CartoonMenu) and BuildArvinPart (the match's lobby) add the store
    /// canvas "Canvas_Skin_Store" (StoreSkinController, four tab panels: skins, tiles, items and crowns, each a
    /// LoopScrollRect whose cells come from the prefab named in its prefabSource). Register adds those cell prefabs,
    /// the chests AssetLoader hands OpenTreasureController by name (wooden, silver, golden, magical, spring: a root
    /// with the TreasureController on its child, as CloseTreasure destroys the parent) and their reward card.
    /// The chest panel itself ("Crown", OpenTreasureController) is the menu's; BuildMenuPart adds what an open chest
    /// needs there.
    /// </summary>
    public static class StoreBuilder
    {
        /// <summary>
        /// Each constant is both the name Register files a cell builder under and the prefabName
        /// that List writes into a tab's prefabSource. Renaming one through the constant keeps the
        /// two in step.
        /// </summary>
        public const string SkinCell = "StoreSkinCell", TileCell = "StoreTileCell", ItemCell = "StoreSyrupCell", CrownCell = "StoreCrownCell";
        public const string Card = "TreasureCard";
        /// <summary>
        /// These names are also the prefab names a chest is fetched by. Adding a name registers one
        /// more chest, built the same way as the rest.
        /// </summary>
        public static readonly string[] Chests = { "wooden", "silver", "golden", "magical", "spring" };

        public static void Register()
        {
            Builders.RegisterPrefab(SkinCell, () => Cell<ScrollSkinItemIndexCallback>(SkinCell));
            Builders.RegisterPrefab(TileCell, () => Cell<ScrollTileItemIndexCallback>(TileCell));
            Builders.RegisterPrefab(ItemCell, () => Cell<ScrollSyrupItemIndexCallback>(ItemCell));
            Builders.RegisterPrefab(CrownCell, BuildCrownCell);
            Builders.RegisterPrefab(Card, BuildCard);
            foreach (var name in Chests)
            {
                // Each lambda captures its own n, so the prefab registered as "silver" builds the
                // chest named "silver".
                string n = name;
                Builders.RegisterPrefab(n, () => BuildChest(n));
            }
        }

        /// <summary>
        /// Looks for the components with includeInactive set to true, so disabled menu objects are
        /// found too. When no CartoonMenuController exists, the store is still built but nothing
        /// holds it.
        /// </summary>
        public static void BuildMenuPart(GameObject menuRoot)
        {
            var store = BuildStore(menuRoot.transform);
            var menu = menuRoot.GetComponentInChildren<CartoonMenuController>(true);
            if (menu != null) menu.SkinObj = store;
            // An open chest blurs the menu's camera and hides the guide's blocker, which the guide shows again after it.
            foreach (var cam in menuRoot.GetComponentsInChildren<Camera>(true))
                if (cam.CompareTag("MainCamera") && cam.GetComponent<Blur>() == null) cam.gameObject.AddComponent<Blur>();
            // The blocker canvas is added only when no CanvasBeginnerBlocker exists yet. Building
            // the menu part twice therefore adds no second blocker, and a second Blur is guarded
            // the same way.
            if (menuRoot.GetComponentInChildren<CanvasBeginnerBlocker>(true) == null)
                Ui("Canvas_BeginnerBlocker", menuRoot.transform, typeof(Canvas)).AddComponent<CanvasBeginnerBlocker>();
        }

        /// <summary>
        /// If RoomsBuilder.BuildArvinPart has not yet made the lobby, room is null and SkinObj
        /// stays unset here. RoomsBuilder then links the store itself once it finds the
        /// StoreSkinController. Only the order store first, then lobby, also sets
        /// CreateRoomCanvasUIController.SkinStoreCanvas.
        /// </summary>
        public static void BuildArvinPart(GameObject arvinRoot)
        {
            var store = BuildStore(arvinRoot.transform);
            var room = arvinRoot.GetComponentInChildren<CreateRoomController>(true);
            if (room != null) room.SkinObj = store;
        }

        /// <summary>The store canvas, awake from the start and hidden below the menu (sortingOrder -3, as onBack leaves it).</summary>
        static GameObject BuildStore(Transform parent)
        {
            var go = Ui("Canvas_Skin_Store", parent, typeof(Canvas));
            // The canvas stays inactive while it is filled, so StoreSkinController's Awake and
            // OnEnable wait until every field below is wired. It is activated at the end of this
            // method.
            go.SetActive(false);
            go.GetComponent<Canvas>().sortingOrder = -3;
            var s = go.AddComponent<StoreSkinController>();
            s.mTitleText = Txt("StoreTitle", go.transform);
            s.mCoinsIcon = Img("CoinsIcon", go.transform);
            s.mCoinText = Txt("StoreCoinText", s.mCoinsIcon.transform);
            s.mGemsIcon = Img("GemsIcon", go.transform);
            s.mGmsText = Txt("StoreGemText", s.mGemsIcon.transform);
            s.backBtn = Btn("BackBtn", go.transform, s.onBack).gameObject;

            s.mTabContainerBg = Img("TabContainerBg", go.transform);
            s.mTabContainer = Ui("TabContainer", go.transform);
            s.mCurTabBg = Img("CurTabBg", s.mTabContainer.transform);
            // Both arrays hold four tabs in the order of tabs, and tabScrollRects follows that
            // order too. So index 3 is always Crowns, and its button carries the badge for crowns
            // to buy.
            s.tabBtns = new Button[4];
            s.tabImages = new Image[4];
            string[] tabs = { "Skins", "Tiles", "Items", "Crowns" };
            for (int i = 0; i < 4; i++)
            {
                s.tabBtns[i] = Btn("Tab" + tabs[i], s.mTabContainer.transform);
                s.tabImages[i] = s.tabBtns[i].image;
            }
            s.mAvaliablePurchaseCrownNumImg = Img("CrownsToBuy", s.tabBtns[3].transform);
            s.mAvaliablePurchaseCrownNumText = Txt("CrownsToBuyCount", s.mAvaliablePurchaseCrownNumImg.transform);

            // Each list object takes its tab's name ("Skins", "Tiles", ...). Crowns scroll
            // vertically, while the other three scroll horizontally.
            s.mLoopScrollRect = List<LoopHorizontalScrollRect>(tabs[0], go.transform, SkinCell);
            s.mLoopTileScrollRect = List<LoopHorizontalScrollRect>(tabs[1], go.transform, TileCell);
            s.mLoopSyrupScrollRect = List<LoopHorizontalScrollRect>(tabs[2], go.transform, ItemCell);
            s.mLoopCrownScrollRect = List<LoopVerticalScrollRect>(tabs[3], go.transform, CrownCell);
            s.tabScrollRects = new LoopScrollRect[] { s.mLoopScrollRect, s.mLoopTileScrollRect, s.mLoopSyrupScrollRect, s.mLoopCrownScrollRect };
            // The refresh timer for items sits inside the items list's object, so it shows and
            // hides with that tab.
            s.mSyrupTimeArea = Ui("SyrupTimeArea", s.mLoopSyrupScrollRect.transform);
            s.mSyrupTime = Ui("SyrupTime", s.mSyrupTimeArea.transform);
            s.mSyrupRefrsehTimeText = Txt("SyrupRefreshTime", s.mSyrupTime.transform);

            // Placeholders.Fill runs on the finished tree while it is still inactive, before the
            // activation on the next line.
            Placeholders.Fill(go);
            go.SetActive(true);
            return go;
        }

        static LoopScrollRect List<T>(string name, Transform parent, string cell) where T : LoopScrollRect
        {
            var go = Ui(name, parent);
            var content = Ui("Content", go.transform);
            var list = go.AddComponent<T>();
            list.content = (RectTransform)content.transform;
            // Each list keeps a pool of 5 cells of its prefab, fetched by name when the list needs
            // them.
            list.prefabSource = new LoopScrollPrefabSource { prefabName = cell, poolSize = 5 };
            return list;
        }

        // Cells: each price sits on the button that shows it, so `screen` lists what a cell offers.

        static GameObject Cell<T>(string name) where T : BaseScrollIndexCallback
        {
            // A null parent makes the cell a root object, as a prefab is.
            var go = Ui(name, null);
            var c = go.AddComponent<T>();
            // Set needs a public instance field of exactly this name on the concrete callback
            // type. Otherwise GetField returns null and the call throws NullReferenceException.
            Set(c, "mSkinName", Txt("Name", go.transform));
            // Makes a button object named after the field, with its text child inside it. For
            // example, "mSkinPurchase" gets a child "Price".
            PriceButton(c, "mSkinPurchase", "mPrice", "Price");
            PriceButton(c, "mGemButton", "mGemPrice", "GemPrice");
            PriceButton(c, "mBtnAd", "mAdPrice", "AdsToWatch");
            PriceButton(c, "mBtnOnlyShow", "mTextOnlyShow", "OnlyShow");
            var left = Txt("RentalLeft", go.transform);
            left.gameObject.SetActive(false);
            Set(c, "mExpireText", left);
            // Only skin cells get the suit flag, and only item cells get the owned-count area.
            // Tile cells get neither.
            if (c is ScrollSkinItemIndexCallback)
            {
                var suit = Ui("SuitFlag", go.transform);
                Set(c, "mSuitFlag", suit);
                Set(c, "mSuitText", Txt("Suit", suit.transform));
            }
            if (c is ScrollSyrupItemIndexCallback)
            {
                var owned = Ui("OwnedArea", go.transform);
                Set(c, "OwnedArea", owned);
                Set(c, "mOwnedNum", Txt("OwnedCount", owned.transform));
            }
            // Links the guide's controller to this cell's callback, on the same object.
            go.AddComponent<NewGuideIndexController>().mBaseScrollIndexCallback = c;
            return Placeholders.Fill(go);
        }

        /// <summary>A cell's button (the field of that name) with the text it shows on it.</summary>
        static void PriceButton(BaseScrollIndexCallback c, string buttonField, string textField, string textName)
        {
            var button = Btn(buttonField, c.transform);
            Set(c, buttonField, button);
            Set(c, textField, Txt(textName, button.transform));
        }

        static GameObject BuildCrownCell()
        {
            // Crown cells use a single callback type, so their fields are set directly rather than
            // by name.
            var go = Ui(CrownCell, null);
            var c = go.AddComponent<ScrollCrownItemIndexCallback>();
            c.mSkinName = Txt("Name", go.transform);
            c.mSkinPurchase = Btn("mSkinPurchase", go.transform);
            c.mPrice = Txt("Price", c.mSkinPurchase.transform);
            c.mGemButton = Btn("mGemButton", go.transform);
            c.mGemPrice = Txt("GemPrice", c.mGemButton.transform);
            c.mIAPButton = Btn("mIAPButton", go.transform);
            c.mIAPPrice = Txt("IAPPrice", c.mIAPButton.transform);
            c.mBtnAd = Btn("mBtnAd", go.transform);
            c.mAdPrice = Txt("AdsToWatch", c.mBtnAd.transform);
            c.mButtonOnlyShow = Btn("mButtonOnlyShow", go.transform);
            c.mTextOnlyShow = Txt("OnlyShow", c.mButtonOnlyShow.transform);
            c.mGemsText = Txt("Amount", go.transform);
            c.mGemsText.gameObject.AddComponent<Outline>();
            c.mCrownContainer = Img("CrownContainer", go.transform);
            c.crowns = new Image[3];
            // Makes three crown images named crown1, crown2 and crown3 under the container,
            // matching indices 0 to 2 of crowns.
            for (int i = 0; i < 3; i++) c.crowns[i] = Img("crown" + (i + 1), c.mCrownContainer.transform);
            c.mButtonOpen = Btn("mButtonOpen", go.transform);
            c.mButtonInfo = Btn("mButtonInfo", go.transform);
            c.mButtonTime = Btn("mButtonTime", go.transform);
            c.mTextTime = Txt("CooldownLeft", c.mButtonTime.transform);
            c.AdsCdArea = Ui("AdsCdArea", go.transform);
            c.mBtnCDAd = Btn("mBtnCDAd", c.AdsCdArea.transform);
            c.mAdCDPrice = Txt("AdsToSkipCooldown", c.mBtnCDAd.transform);
            c.mAdCDTimeText = Txt("AdCooldownLeft", c.AdsCdArea.transform);
            var dialog = Ui("ADCDDialog", go.transform);
            // The ad cool-down dialog starts hidden.
            dialog.SetActive(false);
            c.mADCDDialog = dialog.AddComponent<ADCDDialog>();
            c.SaleArea = Ui("SaleArea", go.transform);
            c.mSaleText = Txt("Sale", c.SaleArea.transform);
            c.mExpireText = Txt("RentalLeft", go.transform);
            c.mExpireText.gameObject.SetActive(false);
            return Placeholders.Fill(go);
        }

        // Chests and their cards: sprites and text meshes in the world, beside the menu canvas.

        static GameObject BuildChest(string name)
        {
            var root = new GameObject(name);
            // The Treasure child takes both the sprite renderer and the Animator that
            // TreasureController drives.
            var go = Obj("Treasure", root.transform, typeof(SpriteRenderer), typeof(Animator));
            var t = go.AddComponent<TreasureController>();
            t.treasureRenderer = go.GetComponent<SpriteRenderer>();
            t.anima = go.GetComponent<Animator>();
            // Every chest takes the card prefab by name, so Card must be registered before a chest
            // is built. Register adds it before the chests.
            t.card = Builders.Prefab(Card);
            t.particleObj = Obj("Particles", go.transform, typeof(ParticleSystem));
            t.cardCountSprite = Obj("CardCount", go.transform, typeof(SpriteRenderer));
            // Hiding the count sprite also hides the "CardsLeft" mesh under it.
            t.cardCountSprite.SetActive(false);
            t.cardCountText = Mesh("CardsLeft", t.cardCountSprite.transform);
            return Placeholders.Fill(root);
        }

        static GameObject BuildCard()
        {
            var go = new GameObject(Card);
            var c = go.AddComponent<CardController>();
            // Cards are sprites and TextMeshes in the world rather than UI, so these children use
            // a plain Transform instead of a RectTransform.
            c.OutlineSprite = Sprite("Outline", go.transform);
            c.BgSprite = Sprite("Bg", go.transform);
            c.GiftSprite = Sprite("Gift", go.transform);
            c.TileSprite = Sprite("Tile", go.transform);
            c.SkillSprite = Sprite("Skill", go.transform);
            c.SkinLightSprite = Sprite("SkinLight", go.transform);
            c.Name = Mesh("CardName", go.transform);
            c.Content = Mesh("CardContent", go.transform);
            c.NameS = Mesh("CardNameShadow", go.transform);
            c.ContentS = Mesh("CardContentShadow", go.transform);
            return Placeholders.Fill(go);
        }

        static SpriteRenderer Sprite(string name, Transform parent) { return Obj(name, parent, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>(); }

        /// <summary>A text mesh with its renderer and a font, as the editor makes one.</summary>
        static TextMesh Mesh(string name, Transform parent)
        {
            var m = Obj(name, parent, typeof(MeshRenderer), typeof(TextMesh)).GetComponent<TextMesh>();
            // Each mesh gets a Font instance of its own, named "Arial", with a fixed size of 32
            // and a character size of 0.1.
            m.font = new Font { name = "Arial" };
            m.fontSize = 32;
            m.characterSize = 0.1f;
            return m;
        }

        // Building blocks ------------------------------------------------------------------------

        /// <summary>A UI object (RectTransform).</summary>
        static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            // Every UI helper below goes through here, so each object it makes has a RectTransform
            // before its other components are added.
            var go = Obj(name, parent, typeof(RectTransform));
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        static Image Img(string name, Transform parent) { return Ui(name, parent, typeof(Image)).GetComponent<Image>(); }

        static Text Txt(string name, Transform parent) { return Ui(name, parent, typeof(Text)).GetComponent<Text>(); }

        static Button Btn(string name, Transform parent, UnityAction onClick = null)
        {
            // Each store button carries an Image and a ButtonClickTriggerListener. With no
            // onClick, it is left with no listener, as the tab and cell buttons are here.
            var b = Ui(name, parent, typeof(Image), typeof(Button), typeof(ButtonClickTriggerListener)).GetComponent<Button>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        static void Set(object target, string field, object value)
        {
            // Finds the field on the runtime type of target, not on the declared
            // BaseScrollIndexCallback, so fields of the concrete subclasses are found.
            target.GetType().GetField(field).SetValue(target, value);
        }
    }
}
