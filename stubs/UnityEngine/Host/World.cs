// Stand-in for the Unity player: the live objects, message dispatch, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn {
    /// <summary>
    /// Only these message names are looked up, so scripts never get FixedUpdate, OnApplicationQuit,
    /// collision or trigger messages here, though Unity sends them.
    /// </summary>
    internal enum MessageKind { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }

    /// <summary>Everything alive in the stand-in, and the order in which scripts hear their messages.</summary>
    internal static class World {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Camera> Cameras = new List<Camera>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<Type, MethodInfo[]> messageMethods = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] messageNames = Enum.GetNames(typeof(MessageKind));

        static MethodInfo[] MethodsOf(Type type) {
            if (messageMethods.TryGetValue(type, out var found)) return found;
            found = new MethodInfo[messageNames.Length];
            for (int i = 0; i < found.Length; i++)
                for (var t = type; t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(messageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messageMethods[type] = found;
        }

        /// <summary>Calls one message if the script has it; an exception is logged, as Unity does, and the frame goes on.</summary>
        internal static void Send(MonoBehaviour mb, MessageKind kind) {
            if (mb.destroyed && kind != MessageKind.OnDestroy) return;
            if (mb.handlers == null) {
                var methods = MethodsOf(mb.GetType());
                mb.handlers = Array.ConvertAll(methods, m => m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), mb, m));
            }
            var handler = mb.handlers[(int)kind];
            if (handler == null) return;
            try { handler(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Awake, then OnEnable if enabled: on AddComponent to an active object or on first activation.</summary>
        internal static void Wake(MonoBehaviour mb) {
            if (mb.awake) return;
            mb.awake = true;
            Behaviours.Add(mb);
            Send(mb, MessageKind.Awake);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, MessageKind.OnEnable);
        }

        internal static void Activate(GameObject go) {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) {
                    if (!mb.awake) Wake(mb);
                    else if (mb.enabled) Send(mb, MessageKind.OnEnable);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfValue) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go) {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awake) {
                    if (mb.enabled) Send(mb, MessageKind.OnDisable);
                    StopCoroutines(mb);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfValue) Deactivate(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t) => doomed.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));

        internal static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            if (obj is GameObject go) {
                if (go.activeInHierarchy) Deactivate(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                DestroyTree(go);
            } else if (obj is Component c && c is not Transform) {
                if (c is MonoBehaviour mb && mb.awake) {
                    if (mb.isActiveAndEnabled) Send(mb, MessageKind.OnDisable);
                    StopCoroutines(mb);
                }
                c.gameObject.components.Remove(c);
                Finish(c);
            } else if (obj is not Component) obj.destroyed = true;
        }

        static void DestroyTree(GameObject go) {
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray()) Finish(c);
            go.destroyed = true;
            Objects.Remove(go);
        }

        static void Finish(Component c) {
            if (c is MonoBehaviour mb && mb.awake) {
                StopCoroutines(mb);
                Send(mb, MessageKind.OnDestroy);
                Behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.Detached();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StopCoroutines(MonoBehaviour mb) { foreach (var co in coroutines) if (ReferenceEquals(co.owner, mb)) co.done = true; }

        static void Step(Coroutine co) {
            try {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            } catch (Exception e) { co.done = true; Debug.LogException(e); return; }
            switch (co.routine.Current) {
                case WaitForSeconds w: float until = Time.time + w.seconds; co.waiting = () => Time.time < until; break;
                case Coroutine inner: co.waiting = () => !inner.done; break;
                case IEnumerator nested: var child = StartCoroutine(co.owner, nested); co.waiting = () => !child.done; break;
                case AsyncOperation op: co.waiting = () => !op.isDone; break;
                default: int frame = Time.frameCount; co.waiting = () => Time.frameCount == frame; break;
            }
        }

        /// <summary>One frame of the player loop after time and input have advanced.</summary>
        internal static void RunFrame() {
            var live = Behaviours.ToArray();
            foreach (var mb in live)
                if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; Send(mb, MessageKind.Start); }
            Broadcast(live, MessageKind.Update);
            foreach (var co in coroutines.ToArray())
                if (!co.done) {
                    if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                    else if (!co.waiting()) Step(co);
                }
            coroutines.RemoveAll(co => co.done);
            Broadcast(live, MessageKind.LateUpdate);
            StandInUiHooks.BeginGui();
            // OnGUI is sent once per frame here, whereas Unity calls it once for each GUI event,
            // so at least a layout pass and a repaint pass.
            Broadcast(Behaviours.ToArray(), MessageKind.OnGUI);
            DestroyDue();
        }

        static void Broadcast(MonoBehaviour[] live, MessageKind kind) {
            foreach (var mb in live) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, kind);
        }

        static void DestroyDue() {
            while (true) {
                var due = doomed.FindAll(d => d.at <= Time.time);
                if (due.Count == 0) return;
                doomed.RemoveAll(d => d.at <= Time.time);
                foreach (var d in due) if (d.obj) DestroyNow(d.obj);
            }
        }

        /// <summary>Destroys every object (OnDisable, OnDestroy) and forgets everything.</summary>
        internal static void Clear() {
            foreach (var go in Objects.ToArray()) if (!go.destroyed && go.transform.parentTransform is null) DestroyNow(go);
            Objects.Clear(); Behaviours.Clear(); Colliders.Clear(); Cameras.Clear(); coroutines.Clear(); doomed.Clear();
        }
    }
}
