// Stand-in for Unity's canvas and layout components (Canvas, CanvasGroup, CanvasScaler, GridLayoutGroup, LayoutUtility, Shadow/Outline): settings are held; no layout pass runs.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;
        [SerializeField] Camera m_Camera;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Constraint m_Constraint;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => Preferred(rect, 0);
        public static float GetPreferredHeight(RectTransform rect) => Preferred(rect, 1);

        // The largest preferred size of the layout elements on the object (here: Text), else the rect's own size.
        static float Preferred(RectTransform rect, int axis)
        {
            float best = -1;
            foreach (var t in rect.GetComponents<Text>()) best = Math.Max(best, axis == 0 ? t.preferredWidth : t.preferredHeight);
            // Unity's LayoutUtility gives 0 when the object has no layout element, and it weighs
            // min sizes and element priorities; this stub does neither and falls back to the
            // rect's own size instead.
            return best >= 0 ? best : (axis == 0 ? rect.rect.width : rect.rect.height);
        }
    }

    public class Shadow : UIBehaviour
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }

    public class Outline : Shadow { }
}
