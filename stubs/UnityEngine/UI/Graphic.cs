// Stand-in for UnityEngine.UI's drawing base (Graphic, CanvasRenderer, VertexHelper, UIVertex): nothing is drawn; SetVerticesDirty runs the subclass's OnPopulateMesh into a VertexHelper.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        [NonSerialized] internal float m_Alpha = 1f;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        // Unity rebuilds at the next canvas update; here the mesh is built at once and not drawn.
        public void SetVerticesDirty() => OnPopulateMesh(new VertexHelper());

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        // Nothing is drawn, so the fade lands at once on its end value.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => verts.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }
}
