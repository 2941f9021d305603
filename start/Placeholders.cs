using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// What loading a scene's data gives every component: each serialized field left null gets a value, as
    /// the inspector would have. An engine-typed reference (GameObject, Transform, Text, Image, Button,
    /// AudioSource, Sprite, ...) gets a blank placeholder (a child object named after the field, or a blank
    /// asset); strings become "", arrays and lists empty, [Serializable] plain classes a new instance.
    /// References to the game's own components and prefabs are not guessed: the builders set them by hand.
    /// </summary>
    public static class Placeholders
    {
        static readonly Assembly Engine = typeof(GameObject).Assembly;

        public static GameObject Fill(GameObject root)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.GetType().Assembly != Engine).ToList())
                FillObject(mb, mb.gameObject);
            return root;
        }

        static void FillObject(object target, GameObject owner)
        {
            for (var t = target.GetType(); t != null && t.Assembly != Engine && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var value = Blank(f.FieldType, f.Name, owner);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static object Blank(Type type, string name, GameObject owner)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.Assembly != Engine || type.IsAbstract) return null;
                var child = Child(owner, name);
                return type == typeof(Transform) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
            }
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                if (type.Assembly != Engine || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
                var asset = (UnityEngine.Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            if (type.IsClass && !typeof(Delegate).IsAssignableFrom(type) && type.GetCustomAttribute<SerializableAttribute>() != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var o = Activator.CreateInstance(type);
                FillObject(o, owner);
                return o;
            }
            return null;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
