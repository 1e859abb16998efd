// Stand-in for what the Unity editor's serialized scenes give a component before it wakes: a
// serialized field of an engine type that the host left empty gets a blank object named
// "Owner.field" (so UI code runs without the scene's assets), and empty strings and collections
// are made, as the engine's deserializer makes them. The project's own types are never filled.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal static bool Serialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        internal static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t));
        }

        internal static void Fill(MonoBehaviour mb)
        {
            for (Type t = mb.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    object value = f.GetValue(mb);
                    Type ft = f.FieldType;
                    if (ft == typeof(string) && value == null) f.SetValue(mb, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1 && value == null) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) && value == null)
                        f.SetValue(mb, Activator.CreateInstance(ft));
                    else if (typeof(Object).IsAssignableFrom(ft) && ft.Assembly == typeof(Object).Assembly && (Object)value == null)
                        f.SetValue(mb, Blank(ft, mb.name + "." + f.Name, mb.transform));
                }
        }

        static Object Blank(Type type, string name, Transform owner)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name);
                go.transform.SetParent(owner, false);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.transform;
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
