// Stand-in for Unity's Resources, TextAsset, Texture, Texture2D and Sprite: text from <DataFolder>/Resources, prefabs from Builders, image sizes from PNG/JPEG headers.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        /// <summary>Stand-in helper for loaders (bundles, Resources): the asset of a file's bytes.</summary>
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }


    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height) { Resize(width, height); }
        void Resize(int w, int h) { base.width = w; base.height = h; m_Pixels = null; }
        public override int width { get { return base.width; } set { } }
        public override int height { get { return base.height; } set { } }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            if (m_Pixels == null) m_Pixels = new Color[width * height];
            m_Pixels[y * width + x] = color;
        }
        /// <summary>
        /// Uploads nothing; Unity copies the set pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        /// <summary>Takes the size from a PNG or JPEG header; false (texture unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            Resize(w, h);
            return true;
        }

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
        }
        /// <summary>
        /// pixelsPerUnit is ignored here; Unity keeps it on the sprite and uses it for the sprite's
        /// world size.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public static class Resources
    {
        /// <summary>Prefabs from Builders; text assets from &lt;DataFolder&gt;/Resources/&lt;path&gt;.*; textures/sprites from image files there.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if ((systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)) && Builders.HasPrefab(path))
                return Builders.Prefab(path);
            string dir = Engine.DataFolder == null ? null : Path.Combine(Engine.DataFolder, "Resources", Path.GetDirectoryName(path) ?? "");
            if (dir == null || !Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            byte[] bytes = File.ReadAllBytes(file);
            Object o = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(bytes);
            else if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Sprite))
            {
                var t = new Texture2D(2, 2);
                if (!t.LoadImage(bytes)) return null;
                o = systemTypeInstance == typeof(Sprite) ? (Object)Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)) : t;
            }
            if (o != null) o.name = Path.GetFileName(path);
            return o;
        }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>A blank asset of the type asked for (fonts and the like hold no data here).</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }
        /// <summary>
        /// Completes at once and frees nothing; in Unity the unload runs asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.isDone = true; return op; }
    }
}
