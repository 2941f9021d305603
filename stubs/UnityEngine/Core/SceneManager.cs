// Stand-in for UnityEngine.SceneManagement: scenes come from Builders; a Single load destroys all but DontDestroyOnLoad objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name { get { return m_Name; } }
        public bool isLoaded { get { return m_Name != null && SceneManager.s_Loaded.Contains(m_Name); } }
        /// <summary>
        /// Valid here means loaded; in Unity a scene that is still loading is already valid while
        /// isLoaded is false.
        /// </summary>
        public bool IsValid() { return isLoaded; }
    }

    public static class SceneManager
    {
        internal static string s_Active = "";
        internal static readonly List<string> s_Loaded = new List<string>();

        public static Scene GetActiveScene() { return new Scene(s_Active); }
        public static Scene GetSceneByName(string name) { return new Scene(s_Loaded.Contains(name) ? name : null); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_Active = scene.name;
            return true;
        }

        /// <summary>Loads at the end of the current frame (at once outside the frame loop).</summary>
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return;
            Engine.AfterFrame(() => Load(sceneName, mode));
        }
        /// <summary>Loads at the end of the current frame (the next one outside the loop); the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return null;
            var op = new AsyncOperation();
            Engine.AtFrameEnd(() => { Load(sceneName, mode); op.isDone = true; });
            return op;
        }

        static bool Check(string name)
        {
            if (Builders.HasScene(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with Builders.");
            return false;
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.SceneObjects().Where(g => g.transform.m_Parent == null && g.m_Scene != Engine.DontDestroyScene))
                    Engine.DestroyNow(go);
                s_Loaded.Clear();
                s_Active = name;
            }
            if (!s_Loaded.Contains(name)) s_Loaded.Add(name);
            string prev = Engine.s_LoadingScene;
            Engine.s_LoadingScene = name;
            // Scene content comes from the delegate registered with Builders, not a scene file as
            // in Unity; Engine.s_LoadingScene names this scene while it runs.
            try { Builders.Scene(name)(); }
            finally { Engine.s_LoadingScene = prev; }
        }

        internal static void ResetScenes() { s_Active = ""; s_Loaded.Clear(); }
    }
}
