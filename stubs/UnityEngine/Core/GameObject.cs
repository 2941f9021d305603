// Stand-in for Unity's GameObject: components, active state, tags, layers and the Find calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal string m_Scene;   // meaningful on roots
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            Type tt = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform);
            var t = (Transform)Activator.CreateInstance(tt, true);
            t.m_GameObject = this;
            m_Components.Add(t);
            Engine.Register(this);
            if (components != null)
                foreach (var c in components) if (c != tt) AddComponent(c);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored, where Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any non-empty string is kept, and null or empty becomes Untagged, where Unity throws for
        /// a tag that is not defined in the project.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && ActiveChain; } }
        internal bool ActiveChain
        {
            get { for (var t = transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false; return true; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.ActiveChanged(this, now);
        }

        // Components -------------------------------------------------------------------------
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return null;
            if (type == typeof(RectTransform)) { if (!(transform is RectTransform)) transform.BecomeRect(); return transform; }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        static bool Is(Component c, Type t) { return !c.m_Destroyed && t.IsInstanceOfType(c); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (Is(c, type)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); Collect(this, type, false, true, l); return l.ToArray(); }
        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var a = GetComponentsInChildren<T>(includeInactive);
            return a.Length > 0 ? a[0] : default(T);
        }
        public Component GetComponentInChildren(Type type) { var a = GetComponentsInChildren(type, false); return a.Length > 0 ? a[0] : null; }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(this, type, true, includeInactive, l);
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.ActiveChain) { var c = t.m_GameObject.GetComponent(typeof(T)); if (c != null) return (T)(object)c; }
            return default(T);
        }

        static void Collect(GameObject go, Type type, bool recurse, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !go.ActiveChain) return;
            foreach (var c in go.m_Components) if (Is(c, type)) into.Add(c);
            if (recurse)
                foreach (var ch in go.transform.m_Children.ToArray()) if (!ch.m_Destroyed) Collect(ch.m_GameObject, type, true, includeInactive, into);
        }
        static T[] Cast<T>(Component[] a) { var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

        // Messages ---------------------------------------------------------------------------
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            // There is no active check, so inactive objects still receive the message, unlike
            // Unity, which does not send messages to inactive objects.
            foreach (var c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                MethodInfo m = Messages.Find(c.GetType(), methodName, 1) ?? Messages.Find(c.GetType(), methodName, 0);
                if (m == null) continue;
                any = true;
                Messages.Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Find -------------------------------------------------------------------------------
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string rest = null;
            bool rooted = name.StartsWith("/");
            if (rooted) name = name.Substring(1);
            int slash = name.IndexOf('/');
            if (slash >= 0) { rest = name.Substring(slash + 1); name = name.Substring(0, slash); }
            foreach (var go in Engine.SceneObjects())
            {
                if (go.m_Name != name || !go.activeInHierarchy) continue;
                if ((rooted || rest != null) && go.transform.m_Parent != null) continue;
                if (rest == null) return go;
                var t = go.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// An unknown tag simply finds nothing and gives null in this stub, unlike Unity, which
        /// throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.SceneObjects()) if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.SceneObjects()) if (go.m_Tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
    }
}
