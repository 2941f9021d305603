// Stand-in for the Avidly/UPLTV PolyAD SDK (Polymer.PolyADSDK): an ad is always ready and is "shown" at once, reporting it watched; A/B config comes from Data/abtconfig.json.
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Polymer
{
    public static class PolyADSDK
    {
        public static Action<string, string> AvidlyRewardDidOpenCallback;
        public static Action<string, string> AvidlyRewardDidClickCallback;
        public static Action<string, string> AvidlyRewardDidCloseCallback;
        public static Action<string, string> AvidlyRewardDidGivenCallback;
        public static Action<string, string> AvidlyRewardDidAbandonCallback;
        public static Action<string, string> AvidlyInterstitialDidShowCallback;
        public static Action<string, string> AvidlyInterstitialDidCloseCallback;
        public static Action<string, string> AvidlyInterstitialDidClickCallback;
        public static Action<string, string> AvidlyBannerDidShowCallback;
        public static Action<string, string> AvidlyBannerDidClickCallback;
        public static Action<string, string> AvidlyBannerDidRemoveCallback;

        static string abtConfig;

        static void Log(string s) { Debug.Log("[PolyAD stand-in] " + s); }

        static void Fire(Action<string, string> cb, string placement, string msg)
        {
            Log(msg + " " + placement);
            if (cb != null) cb(placement, msg);
        }

        public static void initPolyAdSDK(int zone) { Log("initPolyAdSDK " + zone); }

        public static void loadAvidlyAdsByManual() { Log("loadAvidlyAdsByManual"); }

        public static void setManifestPackageName(string packageName) { Log("setManifestPackageName " + packageName); }

        public static void showRewardDebugView() { Log("showRewardDebugView"); }

        /// <summary>
        /// Reads &lt;DataFolder&gt;/abtconfig.json: one object keyed by placement, each value the JSON
        /// object getAbtConfig returns for it. No file: every placement has no config.
        /// </summary>
        public static void initAbtConfigJson(string gameAccountId, bool completeTask, int isPaid, string promotionChannelName, string gender, int age, string[] tags)
        {
            Log("initAbtConfigJson " + gameAccountId + " guideDone=" + completeTask);
            string dir = Engine.DataFolder;
            string file = dir == null ? null : Path.Combine(dir, "abtconfig.json");
            abtConfig = file != null && File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static string getAbtConfig(string placement)
        {
            if (string.IsNullOrEmpty(abtConfig) || placement == null) return null;
            using (var doc = JsonDocument.Parse(abtConfig))
            {
                JsonElement v;
                return doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(placement, out v) ? v.GetRawText() : null;
            }
        }

        public static bool isRewardReady() { return true; }

        /// <summary>
        /// All three callbacks run in order before this returns. With the real SDK they arrive
        /// later, once the ad has actually been shown and closed.
        /// </summary>
        public static void showRewardAd(string placement)
        {
            Fire(AvidlyRewardDidOpenCallback, placement, "reward ad opened");
            Fire(AvidlyRewardDidGivenCallback, placement, "reward given");
            Fire(AvidlyRewardDidCloseCallback, placement, "reward ad closed");
        }

        public static bool isInterstitialReady(string placement) { return true; }

        /// <summary>
        /// Success is reported at once and fail is never called, whereas the real SDK reports
        /// either one after loading.
        /// </summary>
        public static void setIntersitialLoadCallback(string placement, Action<string, string> success, Action<string, string> fail)
        {
            Log("interstitial loaded " + placement);
            if (success != null) success(placement, "loaded");
        }

        public static void showIntersitialAd(string placement)
        {
            Fire(AvidlyInterstitialDidShowCallback, placement, "interstitial shown");
            Fire(AvidlyInterstitialDidCloseCallback, placement, "interstitial closed");
        }

        public static void showBannerAdAtTop(string placement) { Fire(AvidlyBannerDidShowCallback, placement, "banner shown at top"); }

        public static void showBannerAdAtBottom(string placement) { Fire(AvidlyBannerDidShowCallback, placement, "banner shown at bottom"); }
    }
}
