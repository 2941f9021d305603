// Stand-in for Unity's AssetBundleManager sample as customised here (namespace AssetBundles): bundles are folders under <Engine.DataFolder>/AssetBundles/, no download.
//
// Layout: <Engine.DataFolder>/AssetBundles/ must exist (it stands for the manifest); a bundle is the folder
// <bundleName> or <bundleName>.<variant> under it. With ActiveVariants naming a variant whose folder exists, that
// folder wins; else the plain folder; else the first variant folder (by name). A missing folder fails like a failed
// download: GetLoadedAssetBundle gives null and an error text. Loading a bundle takes LoadFrames frames (GetProgress
// moves from 0 to 1); the bundle's assets are read by UnityEngine.AssetBundle, and LoadLevelAsync loads the scene
// through SceneManager (the builders' registry) once the scene's bundle is loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public LoadedAssetBundle(AssetBundle assetBundle) { m_AssetBundle = assetBundle; }
    }

    /// <summary>A pending load; coroutines yield it until IsDone.</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => !IsDone();
        public void Reset() { }
        /// <summary>Called each frame by the manager; false once the operation needs no more updates.</summary>
        internal abstract bool Update();
        public abstract bool IsDone();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    sealed class ManifestOperation : AssetBundleLoadOperation
    {
        bool done;
        internal override bool Update()
        {
            string error;
            if (AssetBundleManager.GetLoadedAssetBundle(AssetBundleManager.ManifestName, out error) != null || error != null) done = true;
            return !done;
        }
        public override bool IsDone() => done;
    }

    sealed class AssetOperation : AssetBundleLoadAssetOperation
    {
        readonly string bundle, asset;
        readonly Type type;
        UnityEngine.Object result;
        bool done;

        internal AssetOperation(string bundle, string asset, Type type) { this.bundle = bundle; this.asset = asset; this.type = type; }

        internal override bool Update()
        {
            if (done) return false;
            string error;
            var loaded = AssetBundleManager.GetLoadedAssetBundle(bundle, out error);
            if (loaded != null) { result = loaded.m_AssetBundle.LoadAsset(asset, type); done = true; }
            else if (error != null) { Debug.LogError(error); done = true; }
            return !done;
        }

        public override bool IsDone() => done;
        public override T GetAsset<T>() => result as T;
    }

    sealed class LevelOperation : AssetBundleLoadOperation
    {
        readonly string bundle, level;
        readonly bool additive;
        AsyncOperation request;
        bool failed;

        internal LevelOperation(string bundle, string level, bool additive) { this.bundle = bundle; this.level = level; this.additive = additive; }

        internal override bool Update()
        {
            if (request != null || failed) return false;
            string error;
            var loaded = AssetBundleManager.GetLoadedAssetBundle(bundle, out error);
            if (loaded != null) request = SceneManager.LoadSceneAsync(level, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            else if (error != null) { Debug.LogError(error); failed = true; }
            return request == null && !failed;
        }

        public override bool IsDone() => failed || (request != null && request.isDone);
    }

    public class AssetBundleManager : MonoBehaviour
    {
        internal const string ManifestName = "AssetBundles";
        /// <summary>Frames a bundle takes to load.</summary>
        internal const int LoadFrames = 3;

        class Pending { public string folder; public int left; }

        static AssetBundleManager s_Manager;
        static string s_BaseURL;
        static string[] s_ActiveVariants = new string[0];
        static readonly Dictionary<string, LoadedAssetBundle> s_Loaded = new Dictionary<string, LoadedAssetBundle>();
        static readonly Dictionary<string, Pending> s_Loading = new Dictionary<string, Pending>();
        static readonly Dictionary<string, string> s_Errors = new Dictionary<string, string>();
        static readonly List<AssetBundleLoadOperation> s_Operations = new List<AssetBundleLoadOperation>();

        public static string[] ActiveVariants
        {
            get { return s_ActiveVariants; }
            set { s_ActiveVariants = value ?? new string[0]; }
        }

        /// <summary>Kept for the error texts; bundles are read from the data folder.</summary>
        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            if (!absolutePath.EndsWith("/")) absolutePath += "/";
            s_BaseURL = absolutePath;
        }

        static string Root => Engine.DataFolder == null ? null : Path.Combine(Engine.DataFolder, ManifestName);

        /// <summary>Starts afresh (a new manager object kept across scenes) and loads the manifest.</summary>
        public static AssetBundleLoadOperation Initialize()
        {
            if (s_Manager == null)
            {
                s_Loaded.Clear(); s_Loading.Clear(); s_Errors.Clear(); s_Operations.Clear();
                var go = new GameObject("AssetBundleManager");
                DontDestroyOnLoad(go);
                s_Manager = go.AddComponent<AssetBundleManager>();
            }
            LoadAssetBundle(ManifestName, true);
            var op = new ManifestOperation();
            s_Operations.Add(op);
            return op;
        }

        /// <summary>The folder name that stands for a bundle: its active variant, the plain name, or its first variant.</summary>
        static string Resolve(string bundle)
        {
            var root = Root;
            if (bundle == ManifestName || root == null || !Directory.Exists(root)) return bundle;
            foreach (var v in s_ActiveVariants)
                if (!string.IsNullOrEmpty(v) && Directory.Exists(Path.Combine(root, bundle + "." + v))) return bundle + "." + v;
            if (Directory.Exists(Path.Combine(root, bundle))) return bundle;
            var first = Directory.GetDirectories(root, bundle + ".*").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).FirstOrDefault();
            return first ?? bundle;
        }

        public static void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
        {
            if (s_Manager == null || (!isLoadingAssetBundleManifest && !s_Loaded.ContainsKey(ManifestName)))
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }
            var folder = Resolve(assetBundleName);
            if (s_Loaded.ContainsKey(folder) || s_Loading.ContainsKey(folder)) return;
            s_Errors.Remove(folder);
            s_Loading[folder] = new Pending { folder = folder, left = LoadFrames };
        }

        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            error = null;
            if (s_Manager == null) return null;
            var folder = Resolve(assetBundleName);
            if (s_Errors.TryGetValue(folder, out error)) return null;
            LoadedAssetBundle loaded;
            return s_Loaded.TryGetValue(folder, out loaded) ? loaded : null;
        }

        /// <summary>0 when not asked for (or failed), rising while loading, 1 once loaded.</summary>
        public static float GetProgress(string assetBundleName)
        {
            if (s_Manager == null) return 0f;
            var folder = Resolve(assetBundleName);
            if (s_Loaded.ContainsKey(folder)) return 1f;
            Pending p;
            return s_Loading.TryGetValue(folder, out p) ? (float)(LoadFrames - p.left) / LoadFrames : 0f;
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            LoadAssetBundle(assetBundleName);
            var op = new AssetOperation(assetBundleName, assetName, type);
            s_Operations.Add(op);
            return op;
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            LoadAssetBundle(assetBundleName);
            var op = new LevelOperation(assetBundleName, levelName, isAdditive);
            s_Operations.Add(op);
            return op;
        }

        void Update()
        {
            if (s_Manager != this) return;
            foreach (var p in s_Loading.Values.ToList())
            {
                if (--p.left > 0) continue;
                s_Loading.Remove(p.folder);
                var root = Root;
                var path = root == null ? null : p.folder == ManifestName ? root : Path.Combine(root, p.folder);
                if (path != null && Directory.Exists(path)) s_Loaded[p.folder] = new LoadedAssetBundle(p.folder == ManifestName ? null : new AssetBundle(p.folder, path));
                else s_Errors[p.folder] = string.Format("Failed downloading bundle {0} from {1}{0}: 404 Not Found (no folder {2})", p.folder, s_BaseURL, path ?? "AssetBundles: no data folder");
            }
            for (int i = 0; i < s_Operations.Count;)
            {
                if (!s_Operations[i].Update()) s_Operations.RemoveAt(i);
                else i++;
            }
        }
    }
}
