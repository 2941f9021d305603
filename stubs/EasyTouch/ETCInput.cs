// Stand-in for EasyTouch Controls (ETCInput, ETCButton, ETCJoystick): no touch screen here; the host presses buttons and holds axes through ETCInput.SetButton/SetAxis.
using System.Collections.Generic;
using UnityEngine;

public static class ETCInput
{
    class ButtonState { public bool pressed; public int downFrame = -1, upFrame = -1; }

    static readonly Dictionary<string, ButtonState> buttons = new Dictionary<string, ButtonState>();
    static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    static int lastFrame;

    static ButtonState State(string name)
    {
        if (Time.frameCount < lastFrame) { buttons.Clear(); axes.Clear(); }  // the engine was reset
        lastFrame = Time.frameCount;
        ButtonState s;
        if (!buttons.TryGetValue(name, out s)) buttons[name] = s = new ButtonState();
        return s;
    }

    /// <summary>Host/test side: press (true) or release (false) a button. GetButtonDown/Up answer true during the next frame.</summary>
    public static void SetButton(string name, bool pressed)
    {
        var s = State(name);
        if (s.pressed == pressed) return;
        s.pressed = pressed;
        if (pressed) s.downFrame = Time.frameCount; else s.upFrame = Time.frameCount;
    }

    /// <summary>Host/test side: hold an axis (-1..1) until it is set again.</summary>
    public static void SetAxis(string name, float value)
    {
        State(name);
        axes[name] = Mathf.Clamp(value, -1f, 1f);
    }

    public static bool GetButtonDown(string name) { var s = State(name); return s.downFrame >= 0 && Time.frameCount == s.downFrame + 1; }

    public static bool GetButtonUp(string name) { var s = State(name); return s.upFrame >= 0 && Time.frameCount == s.upFrame + 1; }

    public static bool GetButton(string name) { return State(name).pressed; }

    public static float GetAxis(string name)
    {
        State(name);
        float v;
        return axes.TryGetValue(name, out v) ? v : 0f;
    }
}

public class ETCButton : MonoBehaviour
{
    public Color normalColor = Color.white;
    public Color pressedColor = Color.white;
    public Sprite pressedSprite;
}

public class ETCJoystick : MonoBehaviour
{
    public bool needVirtualOnDrag = true;
    public Vector2 virtualLocalPosition;
    public Vector2 localOrigin;

    /// <summary>A drag outside the joystick's area steers it: the axes point from the joystick to the touch.</summary>
    public void OnDragOutOfArea(Vector2 screenPosition, Vector2 currentOffset)
    {
        Vector2 dir = screenPosition - (Vector2)transform.position;
        if (dir.sqrMagnitude < 1e-6f) return;
        dir.Normalize();
        virtualLocalPosition = localOrigin + dir * Mathf.Max(currentOffset.magnitude, 1f);
        ETCInput.SetAxis("Horizontal", dir.x);
        ETCInput.SetAxis("Vertical", dir.y);
    }
}
