// The host API of the engine stand-in (core part): used only by the start program and tests, never by the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        static string resourcesPath;

        /// <summary>Where Debug.Log/LogWarning/LogError lines go ("Warning: "/"Error: " prefixed).</summary>
        public static Action<string> Log = Console.WriteLine;

        /// <summary>The Resources/ folder; by default found by walking up from the app's base folder (then the working folder).</summary>
        public static string ResourcesPath
        {
            get => resourcesPath ??= new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }
                .Select(FindResources).FirstOrDefault(p => p != null) ?? "Resources";
            set => resourcesPath = value;
        }

        /// <summary>Application.persistentDataPath.</summary>
        public static string DataPath { get => Application.persistentDataPath; set => Application.persistentDataPath = value; }

        static string FindResources(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return Path.Combine(d.FullName, "Resources");
            return null;
        }

        /// <summary>Adds a scene in build order; build creates its root objects.</summary>
        public static void RegisterScene(string name, Action build) => Engine.scenes.Add((name, build));

        /// <summary>Destroys every object and forgets scenes, assets, time, input, PlayerPrefs memory and log hooks.</summary>
        public static void Reset()
        {
            Engine.Reset();
            PlayerPrefs.HostReset();
            Input.HostReset();
            Log = Console.WriteLine;
        }

        /// <summary>Runs one frame of 1/30 s.</summary>
        public static void Frame()
        {
            Engine.WaitIO();
            if (Engine.pendingScene >= 0) Engine.LoadNow();
            Time.Advance();
            Engine.RunStarts();
            if (Time.timeScale > 0)
            {
                Engine.Broadcast("FixedUpdate");
                Coroutine.Run(Coroutine.Phase.Fixed);
            }
            Engine.Broadcast("Update");
            Coroutine.Run(Coroutine.Phase.Update);
            Engine.RunInvokes();
            Engine.Broadcast("LateUpdate");
            Engine.Broadcast("OnRenderObject");
            Coroutine.Run(Coroutine.Phase.End);
            Engine.RunDestroys();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Runs frames until cond holds (checked before each frame); returns whether it did.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Frame();
            }
            return cond();
        }

        public static void RunSeconds(float s) => Frames((int)Math.Ceiling(s * 30 - 1e-4));

        /// <summary>The application came up: OnApplicationFocus(true), then OnApplicationPause(false), on all active behaviours.</summary>
        public static void ApplicationStarted()
        {
            foreach (var b in Engine.live.ToArray()) if (b.live) Engine.Send(b, "OnApplicationFocus", true, true);
            foreach (var b in Engine.live.ToArray()) if (b.live) Engine.Send(b, "OnApplicationPause", false, true);
        }

        /// <summary>An I/O task (a web request) that the next frame waits for.</summary>
        public static void TrackIO(Task t)
        {
            lock (Engine.io) Engine.io.Add(t);
        }

        /// <summary>"path: text" for each active object with a non-empty Text or InputField text, or a RawImage showing pixels.</summary>
        public static List<string> Screen()
        {
            var lines = new List<string>();
            foreach (var g in Engine.Live())
                foreach (var c in g.components)
                {
                    var text = c is Text t ? t.text : c is InputField f ? f.text
                        : c is RawImage r && r.texture && r.texture.width > 0 ? $"[image {r.texture.width}x{r.texture.height}]" : null;
                    if (!string.IsNullOrEmpty(text)) lines.Add(PathOf(g.transform) + ": " + text);
                }
            return lines;
        }

        static string PathOf(Transform t) => t.parentT is null ? t.name : PathOf(t.parentT) + "/" + t.name;
    }
}
