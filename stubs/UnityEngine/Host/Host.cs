// Stand-in for the Unity player: the hosting API the player program and the tests drive the game with.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn {
    /// <summary>Boots the game's scripts, steps frames and tears everything down.</summary>
    public static class Host {
        public static string[] Args { get; private set; } = new string[0];
        /// <summary>Frame length used by tests and by the console's default wait.</summary>
        public static float FixedDt = 1f / 60f;
        /// <summary>Where Debug.Log lines go, as they happen.</summary>
        public static TextWriter Log = Console.Out;
        public static bool QuitRequested { get; internal set; }

        /// <summary>Starts the game afresh: prefs file, version, the [RuntimeInitializeOnLoadMethod] methods, then one frame.</summary>
        public static void Boot(string[] args, params Assembly[] game) {
            Shutdown();
            Args = args ?? new string[0];
            QuitRequested = false;
            PlayerPrefs.Open();
            var v = game[0].GetName().Version;
            Application.version = v.Major + "." + v.Minor + "." + v.Build;
            var starts = game.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(s => s.attr != null).ToList();
            foreach (var s in starts.Where(s => s.attr.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Call(s.method);
            SceneManager.RaiseLoaded();
            foreach (var s in starts.Where(s => s.attr.loadType != RuntimeInitializeLoadType.BeforeSceneLoad)) Call(s.method);
            Frame(FixedDt);
        }

        static void Call(MethodInfo m) {
            try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>One frame of dt seconds: time, input, then the scripts' messages in Unity's order.</summary>
        public static void Frame(float dt) {
            Time.Advance(dt);
            StandInUiHooks.BeginFrame();
            World.RunFrame();
        }

        /// <summary>Destroys every object and resets time, input and the engine's settings.</summary>
        public static void Shutdown() {
            World.Clear();
            Time.Reset();
            SceneManager.Reset();
            Screen.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.volume = 1f;
            StandInUiHooks.Reset();
        }
    }
}
