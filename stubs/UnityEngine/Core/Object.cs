// Stand-in for Unity (UnityEngine): the base of every engine object, with Unity's null rule.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine {
    /// <summary>Base of engine objects. A destroyed object compares equal to null and is false.</summary>
    public class Object {
        static int lastId;
        readonly int id = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroys the object at the end of this frame, or t seconds from now.</summary>
        public static void Destroy(Object obj, float t = 0f) { if (obj) World.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) World.DestroyNow(obj); }
        /// <summary>Scenes are never unloaded here, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, (position, rotation));

        /// <summary>Without a parent or a place, the copy stands where the original stands in the world.</summary>
        static T Clone<T>(T original, Transform parent, (Vector3 pos, Quaternion rot)? at) where T : Object {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Cloner.CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            var t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            else at ??= (source.transform.position, source.transform.rotation);
            if (at != null) t.SetPositionAndRotation(at.Value.pos, at.Value.rot);
            copy.activeSelfValue = source.activeSelf;
            if (copy.activeInHierarchy) World.Activate(copy);
            return (T)map[original];
        }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object {
            var all = FindObjectsOfType<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>
        /// Results come in the order the objects were created, each object before its own
        /// components in attach order, while Unity promises no order.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object {
            var found = new List<T>();
            foreach (var go in World.Objects) {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components) if (c is T tc) found.Add(tc);
            }
            return found.ToArray();
        }
    }
}
