// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are the host's registered rosters.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        public string name { get; }
        public int buildIndex { get; }

        internal Scene(int handle, string name, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public bool IsValid() => handle > 0;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Engine.active;

        // The load takes effect at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            int i = Engine.scenes.FindIndex(s => s.name == sceneName);
            if (i < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            else Engine.pendingScene = i;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count) Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded.");
            else Engine.pendingScene = sceneBuildIndex;
        }

        internal static void RaiseLoaded(Scene scene)
        {
            // Handlers always get LoadSceneMode.Single because these LoadScene overloads take no
            // mode, unlike Unity's, which also load additively.
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
                try { h(scene, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reset() => sceneLoaded = null;
    }
}
