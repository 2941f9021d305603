// Stand-in for UnityEngine.UI widgets (Text, Image, Selectable, Button, InputField, ScrollRect): they hold their values; nothing is drawn or clicked by an input module.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        // Estimated: a glyph is half the font size wide (a CJK glyph the full size), a line 1.15 sizes high.
        public float preferredWidth
        {
            get { float w = 0; foreach (var line in m_Text.Split('\n')) w = Math.Max(w, LineWidth(line)); return w; }
        }

        // Lines wrap at the rect's width when it has one.
        public float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                int lines = 0;
                foreach (var line in m_Text.Split('\n'))
                    lines += width > 0 ? Math.Max(1, (int)Math.Ceiling(LineWidth(line) / width)) : 1;
                return lines * m_FontSize * 1.15f;
            }
        }

        float LineWidth(string line)
        {
            float w = 0;
            foreach (char c in line) w += Font.Advance(c, m_FontSize);
            return w;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] Sprite m_PressedSprite;
        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
        // Unset, the target is the Image on the same object, as the editor sets it when the widget is added.
        public Image image => (m_TargetGraphic ?? GetComponent<Graphic>()) as Image;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class InputField : Selectable
    {
        [SerializeField] protected string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] float m_HorizontalNormalizedPosition;
        public float horizontalNormalizedPosition { get => m_HorizontalNormalizedPosition; set => m_HorizontalNormalizedPosition = Mathf.Clamp01(value); }
    }
}
