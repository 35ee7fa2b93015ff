// Stand-in for the Unity engine's UnityEngine.SceneManagement: scenes are builders the host registers
// with StandIn.RegisterScene; a load happens at the end of the current frame.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string m_Name;

        public string name { get { return m_Name; } }
        public bool IsValid() { return !string.IsNullOrEmpty(m_Name); }
    }

    public static class SceneManager
    {
        /// <summary>Raised after a scene's objects have been built and brought live (Awake/OnEnable done).</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { m_Name = StandIn.SceneName }; }

        /// <summary>Loads the scene at the end of the current frame (the next StandIn.Step when called from the host).</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName, null); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RequestScene(sceneName, op);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(sceneName); }

        internal static void RaiseLoaded(string name, bool additive)
        {
            sceneLoaded?.Invoke(new Scene { m_Name = name }, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }

        static SceneManager()
        {
            StandIn.Resetting += () => sceneLoaded = null;
        }
    }
}
