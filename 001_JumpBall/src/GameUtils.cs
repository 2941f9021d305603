using UnityEngine;

namespace com.talrevex.mekuru
{
    /// <summary>
    /// App-wide switches: the player's region, the UI theme that follows it, and the local-loading
    /// flags.
    /// </summary>
    public static class GameUtils
    {
        public enum UserRegionEnum { Unknown, China, GreaterChinaOutsideMainland, Global, Japan, IPV6 }

        // The region before a choice: a known one, so a first run asks the player (UserManager.SelectRegion).
        static UserRegionEnum userRegion = UserRegionEnum.Global;

        /// <summary>
        /// Setting the region also picks the theme: Chinese regions get the "spring" UI, every other
        /// region the "global" one. RegionPopup and AssetLoader set it once the server choice is
        /// known, before they swap the popups manager or pick the bundles.
        /// </summary>
        public static UserRegionEnum UserRegion
        {
            get { return userRegion; }
            set
            {
                userRegion = value;
                UIVersion = (value == UserRegionEnum.China || value == UserRegionEnum.GreaterChinaOutsideMainland) ? "spring" : "global";
            }
        }

        /// <summary>
        /// "unspecial" until a region is set, then "spring" or "global"; also the asset-bundle
        /// variant name.
        /// </summary>
        public static string UIVersion { get; private set; } = "unspecial";

        /// <summary>True: the menu scene is loaded by name instead of from its asset bundle.</summary>
        public static bool SceneLoaderLocalMode = false;

        /// <summary>True: the asset bundles come from http://127.0.0.1:7888/ instead of the configured URL.</summary>
        public static bool SceneLoaderLocalDownloadMode = false;

        /// <summary>
        /// Nearby multiplayer pairs devices through iBeacon, which only the iOS build has.
        /// </summary>
        public static bool IsLocalMultiPlayAvaiable()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public static void SetLayerRecursively(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                SetLayerRecursively(go.transform.GetChild(i).gameObject, layer);
            }
        }
    }
}
