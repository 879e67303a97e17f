// Stand-in for the Unity player: Instantiate's deep copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn {
    /// <summary>
    /// Copies a GameObject tree with Unity's serialization rule: public or [SerializeField] fields of
    /// serializable types (engine components copy all their state); references into the tree point into the copy.
    /// </summary>
    internal static class Cloner {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The copy's root comes back inactive; the caller parents it and then activates it.</summary>
        internal static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
            var copy = Shell(source, map);
            copy.activeSelfValue = false;
            foreach (var pair in map)
                if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);
            return copy;
        }

        static GameObject Shell(GameObject source, Dictionary<Object, Object> map) {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, activeSelfValue = source.activeSelfValue };
            var from = source.transform;
            var t = from is RectTransform r
                ? new RectTransform { anchorMin = r.anchorMin, anchorMax = r.anchorMax, pivot = r.pivot, anchoredPosition = r.anchoredPosition, sizeDelta = r.sizeDelta }
                : new Transform();
            t.localPositionValue = from.localPositionValue; t.localRotationValue = from.localRotationValue; t.localScaleValue = from.localScaleValue;
            go.Attach(t);
            map[source] = go; map[from] = t;
            foreach (var c in source.components)
                if (c is not Transform) {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(cc);
                    map[c] = cc;
                }
            foreach (var child in from.children) {
                var ct = Shell(child.gameObject, map).transform;
                ct.parentTransform = t;
                t.children.Add(ct);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType) {
                if (type == typeof(MonoBehaviour)) continue;
                bool all = type.Assembly == engine;
                foreach (var f in type.GetFields(Fields)) {
                    bool kept = !f.IsDefined(typeof(NonSerializedAttribute), false);
                    if (all ? kept : !f.IsInitOnly && (f.IsPublic && kept || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        static bool Serialized(Type t) {
            // The element type is tested recursively, so jagged arrays and nested lists such as
            // int[][] or List<int[]> count as serialized and are copied; Unity's serializer skips
            // nested containers.
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == engine && !typeof(Delegate).IsAssignableFrom(t)
                || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        static object Copy(object value, Dictionary<Object, Object> map) {
            switch (value) {
                // A null field of a [Serializable] class type stays null in the copy, whereas
                // Unity's serializer gives such a field a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Copy(item, map));
                    return copy;
            }
            var type = value.GetType();
            if (type.IsValueType || type.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type)) return value;
            // Every field of a plain class instance is copied here, private and [NonSerialized]
            // ones included, while Unity copies only the fields it serializes.
            var clone = memberwiseClone.Invoke(value, null);
            for (var t = type; t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) f.SetValue(clone, Copy(f.GetValue(value), map));
            return clone;
        }
    }
}
