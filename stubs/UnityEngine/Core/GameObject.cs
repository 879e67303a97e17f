// Stand-in for Unity (UnityEngine): GameObject, a named, tagged holder of components in the hierarchy.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine {
    /// <summary>An object in the scene: a Transform first, then its other components.</summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true) {
            foreach (var t in components) if (t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool withTransform) {
            this.name = name;
            if (withTransform) Attach(new Transform());
            World.Objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer in this stub, while Unity reports an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// A tag that is not defined just gives false in this stub, where Unity reports it as an
        /// error.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy {
            get { for (var t = transform; t is not null; t = t.parentTransform) if (!t.gameObject.activeSelfValue) return false; return true; }
        }

        /// <summary>Activating runs Awake and OnEnable below; deactivating runs OnDisable and ends coroutines.</summary>
        public void SetActive(bool value) {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was == activeInHierarchy) return;
            if (value) World.Activate(this); else World.Deactivate(this);
        }

        internal void Attach(Component c) {
            c.owner = this;
            components.Add(c);
            c.Attached();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
                    if (need == typeof(RectTransform)) UseRectTransform();
                    else if (need != null && GetComponent(need) == null) AddComponent(need);
                }
            if (type == typeof(RectTransform)) { UseRectTransform(); return transform; }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb && activeInHierarchy) World.Wake(mb);
            return c;
        }

        /// <summary>Swaps the Transform for a RectTransform in place, keeping parent, children and sibling order.</summary>
        void UseRectTransform() {
            var old = transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { localPositionValue = old.localPositionValue, localRotationValue = old.localRotationValue, localScaleValue = old.localScaleValue };
            rt.owner = this;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform is not null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child.parentTransform = rt;
            components[0] = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>() => components.Find(c => c is T) is T t ? t : default;
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> found) {
            var go = t.gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T tc) found.Add(tc);
            foreach (var child in t.children.ToArray()) Collect(child, includeInactive, found);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) {
            for (var t = transform; t is not null; t = t.parentTransform)
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type) => Primitives.Create(type);
    }
}
