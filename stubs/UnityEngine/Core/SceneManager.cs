// Stand-in for UnityEngine.SceneManagement (Unity engine, not available here): scenes are set-up functions that the
// host registers by name. LoadScene runs one (Single first destroys the objects of the loaded scenes); its objects
// remember the scene and all get Awake before any Start. A load asked for during a frame or a scene build waits for
// the end of that build, or for the next frame, as Unity loads scenes on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal string m_name;
        public string name { get { return m_name ?? ""; } }
        public bool isLoaded { get { return m_name != null && SceneManager.s_loaded.Contains(m_name); } }
    }

    public class SceneManager
    {
        private static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        internal static readonly List<string> s_loaded = new List<string>();
        private static readonly List<KeyValuePair<string, LoadSceneMode>> s_queue = new List<KeyValuePair<string, LoadSceneMode>>();
        private static string s_active;
        private static string s_building;
        private static bool s_busy;

        public static Scene GetActiveScene()
        {
            Scene s = new Scene();
            s.m_name = s_active;
            return s;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_queue.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            if (!s_busy && !EngineLoop.s_inFrame) RunQueuedLoads();
        }

        /// <summary>Host: the code that builds the named scene's objects (as the Unity scene file would hold them).</summary>
        public static void HostRegisterScene(string name, Action build)
        {
            s_builders[name] = build;
        }

        /// <summary>The scene that a GameObject made now belongs to: the one being built, else the active one
        /// (null before any scene is loaded: such objects, e.g. prefab templates, are never unloaded).</summary>
        internal static string SceneForNewObjects()
        {
            return s_building ?? s_active;
        }

        internal static void RunQueuedLoads()
        {
            if (s_busy) return;
            s_busy = true;
            try
            {
                while (s_queue.Count > 0)
                {
                    KeyValuePair<string, LoadSceneMode> load = s_queue[0];
                    s_queue.RemoveAt(0);
                    Load(load.Key, load.Value);
                }
            }
            finally
            {
                s_busy = false;
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroyScenes(s_loaded.ToArray());
                s_loaded.Clear();
            }
            if (!s_loaded.Contains(name)) s_loaded.Add(name);
            if (mode == LoadSceneMode.Single || s_active == null) s_active = name;
            string previous = s_building;
            s_building = name;
            EngineLoop.s_deferDepth++;
            try { s_builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = previous; EngineLoop.s_deferDepth--; }
            if (EngineLoop.s_deferDepth == 0) EngineLoop.FlushPending();
        }

        /// <summary>No scene loaded any more; the registered set-ups stay.</summary>
        internal static void ResetState()
        {
            s_loaded.Clear();
            s_queue.Clear();
            s_active = null;
            s_building = null;
            s_busy = false;
        }
    }
}
