using UnityEngine;

namespace Start
{
    /// <summary>
    /// The prefabs of the app-wide managers that NetworkManagerCreator (Loading scene) instantiates once and keeps
    /// across scenes, each an object with the project's own component (or the plug-in's): NetworkManager (its
    /// PhotonView with id 10, its four PlayMaker graphs filled by NetworkFsm, PingLogic and the IBeaconManager by
    /// RoomsBuilder), UserManager, GlobalConfigManager (with the rate box prefab), I18N, LangController,
    /// ActiveWindowManager, UnityDeeplinks, AssetLoader (with the AudioManager prefab it makes once the bundles are
    /// in: nine AudioSources, in the order AudioManager reads them), DownloadFiles, ChinaPublish (off) and the
    /// iBeacon plug-in object (made only on an iPhone). The popups managers are in Popups.
    /// </summary>
    public static class Managers
    {
        public const string NetworkManager = "NetworkManager", AudioManager = "AudioManager", IBeacon = "iBeacon",
            UserManager = "UserManager", I18N = "I18N", GlobalConfigManager = "GlobalConfigManager",
            LangController = "LangController", ActiveWindowManager = "ActiveWindowManager",
            UnityDeeplinks = "UnityDeeplinks", AssetLoader = "AssetLoader", DownloadFiles = "DownloadFiles",
            ChinaPublish = "ChinaPublish", RateBox = "RateBox";

        public static void Register()
        {
            Builders.RegisterPrefab(NetworkManager, BuildNetworkManager);
            Builders.RegisterPrefab(AudioManager, BuildAudioManager);
            Builders.RegisterPrefab(IBeacon, () => new GameObject(IBeacon, typeof(iBeaconReceiver), typeof(iBeaconServer)));
            Builders.RegisterPrefab(UserManager, () => One<UserManager>(UserManager));
            Builders.RegisterPrefab(I18N, () => One<Honeti.I18N>(I18N));
            Builders.RegisterPrefab(GlobalConfigManager, () => One<GlobalConfigManager>(GlobalConfigManager, g => g.rateBoxPrefab = Builders.Prefab(RateBox)));
            Builders.RegisterPrefab(RateBox, () => new GameObject(RateBox));
            Builders.RegisterPrefab(LangController, () => One<LangController>(LangController));
            Builders.RegisterPrefab(ActiveWindowManager, () => One<ActiveWindowManager>(ActiveWindowManager));
            Builders.RegisterPrefab(UnityDeeplinks, () => One<UnityDeeplinks>(UnityDeeplinks));
            Builders.RegisterPrefab(AssetLoader, () => One<AssetLoader>(AssetLoader, a => a.AudioManagerPrefab = Builders.Prefab(AudioManager)));
            Builders.RegisterPrefab(DownloadFiles, () => One<DownloadFiles>(DownloadFiles));
            Builders.RegisterPrefab(ChinaPublish, () => One<ChinaPublish>(ChinaPublish));
        }

        static GameObject One<T>(string name, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            var c = go.AddComponent<T>();
            if (setup != null) setup(c);
            return Placeholders.Fill(go);
        }

        static GameObject BuildNetworkManager()
        {
            var go = new GameObject(NetworkManager);
            go.AddComponent<PhotonView>().viewID = 10;
            var nm = go.AddComponent<NetworkManager>();
            NetworkFsm.Fill(nm);
            RoomsBuilder.BuildNetworkManagerPart(go);
            return Placeholders.Fill(go);
        }

        static GameObject BuildAudioManager()
        {
            var go = new GameObject(AudioManager);
            // 0 bgm, 1 game, 2 voice, 3 kill voice, 4 click, 5 slowdown, 6 coin, 7 gem, 8 chest.
            for (int i = 0; i < 9; i++) go.AddComponent<AudioSource>();
            go.AddComponent<AudioManager>();
            return go;
        }
    }
}
