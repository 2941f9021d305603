// Stand-in for UnityEngine.AssetBundle: a bundle is a folder; each file under it is an asset named by its relative path (lowercased, '/').
// Text files load as TextAsset with their bytes; .png/.jpg as Texture2D (size from the header; an empty file gives a blank 2x2)
// and as Sprite; .wav/.mp3/.ogg as a silent AudioClip; .mat as a blank Material; .prefab as the Builders prefab of the file's
// name without extension; .unity files are scenes (loaded through SceneManager), not assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly string[] names;
        readonly Dictionary<string, string> files = new Dictionary<string, string>();   // asset name -> file
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public AssetBundle(string name, string folder)
        {
            this.name = name;
            foreach (var f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                if (Path.GetExtension(f).ToLowerInvariant() != ".unity")
                    files[Path.GetRelativePath(folder, f).Replace('\\', '/').ToLowerInvariant()] = f;
            names = files.Keys.OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public string[] GetAllAssetNames() => (string[])names.Clone();

        // Unity matches the full asset path, the file name, or the file name without extension, ignoring case.
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            string n = name.Replace('\\', '/').ToLowerInvariant();
            foreach (var asset in names)
                if (asset == n || Path.GetFileName(asset) == n || Path.GetFileNameWithoutExtension(asset) == n)
                {
                    var o = Load(asset, type);
                    if (o != null) return o;
                }
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        // The assets of that type, in the order of GetAllAssetNames.
        public AssetBundleRequest LoadAllAssetsAsync<T>()
        {
            var all = new List<Object>();
            foreach (var asset in names) { var o = Load(asset, typeof(T)); if (o != null) all.Add(o); }
            var request = new AssetBundleRequest(all.ToArray());
            request.isDone = true;
            return request;
        }

        Object Load(string asset, Type type)
        {
            Type kind = KindOf(asset);
            if (kind == typeof(Texture2D) && type == typeof(Sprite)) kind = typeof(Sprite);
            if (!type.IsAssignableFrom(kind)) return null;
            string key = asset + "|" + kind.Name;
            if (loaded.TryGetValue(key, out var o) && o != null) return o;
            string file = files[asset];
            string shortName = Path.GetFileNameWithoutExtension(file);
            if (kind == typeof(GameObject))
            {
                o = Builders.Prefab(shortName);
                if (o == null) { Debug.LogError("[AssetBundle " + name + "] no prefab builder registered for " + shortName); return null; }
                return loaded[key] = o;
            }
            else if (kind == typeof(Sprite))
            {
                var t = (Texture2D)Load(asset, typeof(Texture2D));
                o = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
            else if (kind == typeof(Texture2D))
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(ReadBytes(file));
                o = t;
            }
            else if (kind == typeof(AudioClip)) o = new AudioClip(shortName, WavLength(ReadBytes(file)));
            else if (kind == typeof(Material)) o = new Material();
            else o = new TextAsset(ReadBytes(file));
            o.name = shortName;
            loaded[key] = o;
            return o;
        }

        static Type KindOf(string asset)
        {
            switch (Path.GetExtension(asset))
            {
                case ".png": case ".jpg": case ".jpeg": return typeof(Texture2D);
                case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
                case ".mat": return typeof(Material);
                case ".prefab": return typeof(GameObject);
                default: return typeof(TextAsset);
            }
        }

        static byte[] ReadBytes(string file) => File.ReadAllBytes(file);

        // A real PCM WAV gives its own length; a placeholder clip lasts one second.
        static float WavLength(byte[] d)
        {
            if (d.Length >= 44 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F')
            {
                int byteRate = BitConverter.ToInt32(d, 28), dataSize = BitConverter.ToInt32(d, 40);
                if (byteRate > 0) return (float)dataSize / byteRate;
            }
            return 1f;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] assets;
        internal AssetBundleRequest(Object[] assets) { this.assets = assets; }
        public Object[] allAssets => assets;
    }
}
