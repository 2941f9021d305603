// Stand-in for iTween: no in-between frames; a tween component on the target waits delay + time of simulated time, sets the end state, then sends "onupdate" once and "oncomplete".
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutQuad, easeOutElastic }

    [NonSerialized] string kind;
    [NonSerialized] Hashtable args;
    [NonSerialized] Action applyEnd;
    [NonSerialized] float wait;
    [NonSerialized] bool loop;
    [NonSerialized] bool stopped;
    [NonSerialized] float elapsed;

    // ---- the calls ----

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, new Hashtable { { "position", position }, { "time", time } }); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, new Hashtable { { "scale", scale }, { "time", time } }); }

    public static void ColorTo(GameObject target, Color color, float time)
    {
        Launch(target, "color", new Hashtable { { "time", time } }, 0f, () =>
        {
            foreach (var r in target.GetComponentsInChildren<Renderer>(true))
            {
                var sr = r as SpriteRenderer;
                if (sr != null) sr.color = color;
                else if (r.material != null) r.material.color = color;
            }
            foreach (var l in target.GetComponentsInChildren<Light>(true)) l.color = color;
        });
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = IsLocal(args);
        Transform t = target.transform;
        Vector3 start = local ? t.localPosition : t.position;
        Vector3 end = Target(args, "position", start, p => local ? p.localPosition : p.position);
        object path = Arg(args, "path");
        var nodes = path as Transform[];
        var points = path as Vector3[];
        // Only a path's last point is used and the object is never moved along the path, unlike
        // iTween, which follows it.
        if (nodes != null && nodes.Length > 0) end = local ? nodes[nodes.Length - 1].localPosition : nodes[nodes.Length - 1].position;
        else if (points != null && points.Length > 0) end = points[points.Length - 1];
        Launch(target, "move", args, Vector3.Distance(start, end), () => { if (local) t.localPosition = end; else t.position = end; });
    }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        bool local = IsLocal(args);
        Transform t = target.transform;
        Vector3 original = local ? t.localPosition : t.position;
        Vector3 from = Target(args, "position", original, p => local ? p.localPosition : p.position);
        if (local) t.localPosition = from; else t.position = from;
        Launch(target, "move", args, Vector3.Distance(from, original), () => { if (local) t.localPosition = original; else t.position = original; });
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        Vector3 start = t.localScale;
        Vector3 end = Target(args, "scale", start, p => p.localScale);
        Launch(target, "scale", args, Vector3.Distance(start, end), () => t.localScale = end);
    }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        Vector3 original = t.localScale;
        Vector3 from = Target(args, "scale", original, p => p.localScale);
        t.localScale = from;
        Launch(target, "scale", args, Vector3.Distance(from, original), () => t.localScale = original);
    }

    /// <summary>Amounts are whole turns (x 360 degrees) added to the rotation.</summary>
    public static void RotateBy(GameObject target, Hashtable args)
    {
        bool local = IsLocal(args);
        Transform t = target.transform;
        Vector3 amount = Target(args, "amount", Vector3.zero, null) * 360f;
        Vector3 start = local ? t.localEulerAngles : t.eulerAngles;
        Vector3 end = start + amount;
        Launch(target, "rotate", args, amount.magnitude, () => { if (local) t.localEulerAngles = end; else t.eulerAngles = end; });
    }

    /// <summary>A shake ends where it started.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        bool local = IsLocal(args);
        Transform t = target.transform;
        Vector3 start = local ? t.localPosition : t.position;
        Launch(target, "shake", args, 0f, () => { if (local) t.localPosition = start; else t.position = start; });
    }

    /// <summary>Stops every tween on the target where it is, without completing it.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var tw in target.GetComponents<iTween>()) tw.Halt();
    }

    /// <summary>Gizmo drawing in the editor: nothing to draw here.</summary>
    public static void DrawLine(Transform[] line, Color color) { }

    public static void DrawPath(Transform[] path, Color color) { }

    // ---- the tween ----

    static void Launch(GameObject target, string kind, Hashtable args, float distance, Action applyEnd)
    {
        foreach (var old in target.GetComponents<iTween>())
            if (old.kind == kind) old.Halt();
        float time = Arg(args, "time") != null ? Num(args, "time") : 1f;
        if (Arg(args, "speed") != null && Arg(args, "time") == null)
        {
            float speed = Num(args, "speed");
            time = speed > 0f ? distance / speed : 0f;
        }
        var tw = target.AddComponent<iTween>();
        tw.kind = kind;
        tw.args = args;
        tw.applyEnd = applyEnd;
        // An "ignoretimescale" argument is not read, so the wait counts scaled Time.deltaTime,
        // where iTween can count real time.
        tw.wait = Mathf.Max(0f, Num(args, "delay")) + Mathf.Max(0f, time);
        string loopType = Convert.ToString(Arg(args, "looptype"));
        // A loop or ping-pong tween here never sets its end state or sends its callbacks; it only
        // waits until stopped, where iTween repeats the animation.
        tw.loop = loopType != null && (loopType.Equals("loop", StringComparison.OrdinalIgnoreCase) || loopType.Equals("pingPong", StringComparison.OrdinalIgnoreCase));
    }

    void Halt()
    {
        stopped = true;
        Destroy(this);
    }

    void Update()
    {
        if (stopped) return;
        if (applyEnd == null) { Halt(); return; }
        elapsed += Time.deltaTime;
        if (loop || elapsed < wait) return;
        stopped = true;
        applyEnd();
        // No "onstart" callback is sent, unlike iTween, which sends one when the tween begins.
        Send("onupdate", "onupdatetarget", "onupdateparams");
        Send("oncomplete", "oncompletetarget", "oncompleteparams");
        Destroy(this);
    }

    void Send(string key, string targetKey, string paramsKey)
    {
        string method = Arg(args, key) as string;
        if (string.IsNullOrEmpty(method)) return;
        var receiver = Arg(args, targetKey) as GameObject ?? gameObject;
        if (receiver == null) return;
        receiver.SendMessage(method, Arg(args, paramsKey), SendMessageOptions.DontRequireReceiver);
    }

    // ---- arguments (keys are case-insensitive, as in iTween) ----

    static object Arg(Hashtable args, string key)
    {
        if (args == null) return null;
        foreach (DictionaryEntry e in args)
            if (string.Equals(e.Key as string, key, StringComparison.OrdinalIgnoreCase)) return e.Value;
        return null;
    }

    static float Num(Hashtable args, string key)
    {
        object v = Arg(args, key);
        return v == null ? 0f : Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture);
    }

    static bool IsLocal(Hashtable args)
    {
        object v = Arg(args, "islocal");
        return v is bool && (bool)v;
    }

    /// <summary>The end value: the Vector3 (or a Transform's value) under key, then any x/y/z given alone.</summary>
    static Vector3 Target(Hashtable args, string key, Vector3 current, Func<Transform, Vector3> fromTransform)
    {
        Vector3 v = current;
        object o = Arg(args, key);
        if (o is Vector3) v = (Vector3)o;
        else if (o is Transform && fromTransform != null) v = fromTransform((Transform)o);
        if (Arg(args, "x") != null) v.x = Num(args, "x");
        if (Arg(args, "y") != null) v.y = Num(args, "y");
        if (Arg(args, "z") != null) v.z = Num(args, "z");
        return v;
    }
}
