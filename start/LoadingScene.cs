using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The first scene, "Loading", under the root "LoadingScene" (LoadingManagerFill.LoadingSceneParent):
    /// "Loading Camera" (the loading canvas's world camera, replaced by the menu's "Main Camera");
    /// "Canvas_loading" (Canvas, CanvasGroup, LoadingManagerFill) with the background, logo, progress bar
    /// ("LoadingFill", "LoadingPercent"), the stage text "LoadingDesc", the tips ("TipsText") and the spinner
    /// (LoadingImageController); "SplashScreen" (SplashScreen) whose "SplashScreenPanel" fades its logo in and out
    /// (LoadingManagerFill.splashScreen is that panel: the region popup waits until it is hidden);
    /// "NetworkManagerCreator" with the app-wide manager prefabs (Managers) it instantiates once; "AppsFlyerHelper".
    /// The tree is built inactive and woken at the end: the canvas first (its Awake clears PlayerPrefs on a first
    /// run), then the splash, then the creator (whose Awake instantiates the managers).
    /// </summary>
    public static class LoadingScene
    {
        public const string Name = "Loading";
        /// <summary>The tips' inspector keys (TipsText.TipsKey and TipsContentKey), translated from the language file.</summary>
        public const string TipsKey = "^TIPS_TITLE";
        public static readonly string[] TipsContentKeys = { "^TIPS_1", "^TIPS_2", "^TIPS_3" };

        public static void Register()
        {
            Builders.RegisterScene(Name, Build);
            Managers.Register();
            Popups.Register();
            // The "uisprites" bundle's prefabs (the chests), which AssetLoader preloads during this scene.
            StoreBuilder.Register();
        }

        static void Build()
        {
            var root = new GameObject("LoadingScene");
            root.SetActive(false);
            var cam = Ui.Obj("Loading Camera", root.transform, typeof(Camera)).GetComponent<Camera>();

            // The loading screen.
            var canvasGo = Ui.Obj("Canvas_loading", root.transform, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
            var canvas = canvasGo.GetComponent<Canvas>();
            canvas.worldCamera = cam;
            var fill = canvasGo.AddComponent<LoadingManagerFill>();
            fill.loadingCanvas = canvas;
            fill.loadingCanvasGroup = canvasGo.GetComponent<CanvasGroup>();
            fill.LoadingSceneParent = root;
            fill.m_fadeDuration = 0.5f;
            fill.background = Ui.Img("Background", canvasGo.transform);
            fill.backgroundGameObjec1 = Ui.Obj("Background1", fill.background.transform, typeof(RectTransform));
            fill.backgroundGameObject2 = Ui.Obj("Background2", fill.background.transform, typeof(RectTransform));
            fill.logo = Ui.Img("Logo", canvasGo.transform);
            fill.loadingOutside = Ui.Img("LoadingOutside", canvasGo.transform, 640, 48);
            fill.loadingInside = Ui.Img("LoadingInside", fill.loadingOutside.transform, 620, 32);
            fill.loadingInsideGlobalSize = fill.loadingInsideSpringSize = new Vector2(620, 32);
            fill.loadingFillImage = Ui.Img("LoadingFill", fill.loadingInside.transform, 620, 32);
            fill.loadingFillImage.fillAmount = 0;
            fill.loadingTextPercent = Ui.Txt("LoadingPercent", canvasGo.transform, "0%");
            fill.loadingTextDesc = Ui.Txt("LoadingDesc", canvasGo.transform, "");
            var tips = fill.tipsText = Ui.Obj("TipsText", canvasGo.transform, typeof(RectTransform)).AddComponent<TipsText>();
            tips.tipsText = Ui.Txt("Tips", tips.transform, "");
            tips.TipsKey = TipsKey;
            tips.TipsContentKey = new List<string>(TipsContentKeys);
            tips.ChangeTime = 3;
            Ui.Img("LoadingImage", canvasGo.transform).gameObject.AddComponent<LoadingImageController>();
            fill.chinaPublishText = Ui.Txt("ChinaPublishText", canvasGo.transform, "").gameObject;
            fill.chinaPublishText.SetActive(false);
            fill.chinaPublishVersion = Ui.Txt("ChinaPublishVersion", canvasGo.transform, Application.version);
            fill.chinaPublishVersion.gameObject.SetActive(false);

            // The splash: one logo faded in, kept, faded out.
            var splashGo = Ui.Obj("SplashScreen", root.transform, typeof(RectTransform), typeof(Canvas));
            var splash = splashGo.AddComponent<SplashScreen>();
            splash.m_splashScreenPanel = Ui.Obj("SplashScreenPanel", splashGo.transform, typeof(RectTransform));
            var splashLogo = Ui.Img("SplashLogo", splash.m_splashScreenPanel.transform);
            splashLogo.color = new Color(1, 1, 1, 0);
            splash.m_fadeInImages = new List<Image> { splashLogo };
            splash.m_fadeOutImages = new List<Image> { splashLogo };
            splash.chinaPublishText = Ui.Txt("ChinaPublishText", splash.m_splashScreenPanel.transform, "").gameObject;
            splash.chinaPublishText.SetActive(false);
            fill.splashScreen = splash.m_splashScreenPanel;

            // The app-wide managers, made once.
            var creator = Ui.Obj("NetworkManagerCreator", root.transform).AddComponent<NetworkManagerCreator>();
            creator.networkManager = Builders.Prefab(Managers.NetworkManager);
            creator.AudioManager = Builders.Prefab(Managers.AudioManager);
            creator.iBeaconPrefab = Builders.Prefab(Managers.IBeacon);
            creator.UserManager = Builders.Prefab(Managers.UserManager);
            creator.i18nPrefab = Builders.Prefab(Managers.I18N);
            creator.GlobalConfigManagerPrefab = Builders.Prefab(Managers.GlobalConfigManager);
            creator.LangControllerPrefab = Builders.Prefab(Managers.LangController);
            creator.PopupsManagerPrefab = Builders.Prefab(Popups.Manager);
            creator.PopupsManagerSpringPrefab = Builders.Prefab(Popups.ManagerSpring);
            creator.ActiveWindowManagerPrefab = Builders.Prefab(Managers.ActiveWindowManager);
            creator.UnityDeeplinksPrefab = Builders.Prefab(Managers.UnityDeeplinks);
            creator.AssetLoaderPrefab = Builders.Prefab(Managers.AssetLoader);
            creator.DownloadFilesPrefab = Builders.Prefab(Managers.DownloadFiles);
            creator.ChinaPublish = Builders.Prefab(Managers.ChinaPublish);

            Ui.Obj("AppsFlyerHelper", root.transform).AddComponent<AppsFlyerHelper>();   // install attribution

            Placeholders.Fill(root);
            root.SetActive(true);   // wakes the children in this order
        }
    }

    /// <summary>Building blocks of the boot builders: UI objects as the editor makes them.</summary>
    static class Ui
    {
        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static Image Img(string name, Transform parent, float width = 0, float height = 0)
        {
            var img = Obj(name, parent, typeof(Image)).GetComponent<Image>();
            if (width > 0) img.rectTransform.sizeDelta = new Vector2(width, height);
            return img;
        }

        public static Text Txt(string name, Transform parent, string text = null)
        {
            var t = Obj(name, parent, typeof(Text)).GetComponent<Text>();
            if (text != null) t.text = text;
            return t;
        }

        /// <summary>
        /// A button with its label; onClick is wired only for scene objects (Instantiate drops listeners);
        /// `pressListener` adds the game's ButtonClickTriggerListener, as the menu's and the store's buttons have.
        /// </summary>
        public static Button Btn(string name, Transform parent, string label = null, UnityAction onClick = null, bool pressListener = false)
        {
            var b = (pressListener ? Obj(name, parent, typeof(Image), typeof(Button), typeof(ButtonClickTriggerListener))
                : Obj(name, parent, typeof(Image), typeof(Button))).GetComponent<Button>();
            if (label != null) Txt("Text", b.transform, label);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }
    }
}
