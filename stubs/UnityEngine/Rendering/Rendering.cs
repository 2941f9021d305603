// Stand-in for Unity rendering components (Camera, Light, Renderer, Material, Shader, TextMesh, Font, ParticleSystem, Projector, RenderSettings): state only, nothing is drawn; the camera's projection is computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Perspective with a vertical field of view and the screen's aspect; x/y are viewport fractions, z the depth along the view.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Aspect;
            if (Mathf.Abs(p.z) < 1e-6f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (p.z * w) * 0.5f, 0.5f + p.y / (p.z * h) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Aspect;
            float vx = position.x / Screen.width * 2f - 1f, vy = position.y / Screen.height * 2f - 1f;
            var local = new Vector3(vx * w * position.z, vy * h * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        static float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public int cullingMask = -1;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // There are no shader files: every name finds its (one) shader object.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public string sortingLayerName = "Default";
        public int sortingOrder;
        [NonSerialized] bool instanced;

        public Material[] sharedMaterials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        // As in Unity: the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    var shared = sharedMaterial;
                    var copy = shared == null ? new Material() : new Material(shared.shader) { color = shared.color, mainTexture = shared.mainTexture, name = shared.name + " (Instance)" };
                    sharedMaterial = copy;
                    instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct CharacterInfo
    {
        public int advance;
    }

    public class Font : Object
    {
        public Font() { }

        // No glyph tables here: a glyph advances half the size, a CJK or other wide glyph the full size.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = new CharacterInfo { advance = (int)Math.Round(Advance(ch, size == 0 ? 14 : size)) };
            return true;
        }

        internal static float Advance(char c, int size) => c >= 0x1100 ? size : size * 0.5f;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float characterSize = 1f;
    }

    public class ParticleSystem : Component
    {
        public float gravityModifier;
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 10f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        // Lighting is not computed here.
        public static void UpdateEnvironment() { }
    }
}
