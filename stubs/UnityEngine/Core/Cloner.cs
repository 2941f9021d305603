// Stand-in for Unity's Instantiate: copies a GameObject tree, its components' serialized fields, remapping references inside the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Objects that are not GameObjects or components get a shallow memberwise copy, so
                // their reference fields stay shared with the original; Unity copies them through
                // serialization.
                var copy = (Object)MemberwiseCopy(original);
                copy.m_Destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Shell(srcGo, map);
            foreach (var kv in map)
                if (kv.Key is Component sc) CopyFields(sc, kv.Value, map);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            if (parent != null)
            {
                t.m_Parent = parent; parent.m_Children.Add(t);
                if (parent.gameObject.m_IsAsset || Engine.BuildingAsset) Engine.MarkAsset(root);
                if (worldStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            }
            else if (srcGo.transform.m_Parent != null) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            if (root.activeInHierarchy) Engine.ActiveChanged(root, true);
            return map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go; map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
            {
                if (ch.m_Destroyed) continue;
                var cg = Shell(ch.gameObject, map);
                cg.transform.m_Parent = go.transform; go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static FieldInfo[] Fields(Type t)
        {
            FieldInfo[] r;
            if (s_Fields.TryGetValue(t, out r)) return r;
            var l = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Eligible(f.FieldType))
                        l.Add(f);
            return s_Fields[t] = l.ToArray();
        }

        static bool Eligible(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            // Every value type counts here and is copied whole; Unity serializes a custom struct
            // only when it is marked [Serializable], so other struct fields would come back
            // default there.
            if (t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }
        static bool Element(Type e) { return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && Eligible(e); }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = Copy(f.GetValue(src), map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsValueType) return v;
            if (depth > 10) return Skip;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, depth + 1); if (e != Skip) na.SetValue(e, i); }
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list) { var e = Copy(x, map, depth + 1); nl.Add(e == Skip ? null : e); }
                return nl;
            }
            if (!Eligible(t)) return Skip;
            // The copy takes the value's runtime type, so a subclass instance stays a subclass;
            // Unity serializes by the field's declared type and would give the base class.
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        static readonly MethodInfo s_Memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCopy(object o) { return s_Memberwise.Invoke(o, null); }
    }
}
