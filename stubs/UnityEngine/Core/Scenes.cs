// Stand-in for Unity's SceneManager, Scene, AsyncOperation and Resources: scenes and prefabs are
// registered by the host (scenes by name, build index in order of registration); a load happens at
// the end of the frame and destroys all but DontDestroyOnLoad objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// Host call: makes a prefab loadable by name.
        public static void Register(string path, GameObject prefab) { prefabs[path] = prefab; }

        public static Object Load(string path)
        {
            GameObject go;
            return prefabs.TryGetValue(path, out go) ? go : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static int pending = -1;
        static AsyncOperation pendingOp;
        static Scene active;

        /// Host call: registers a scene's builder; the first registered is build index 0.
        public static void RegisterScene(string name, Action build)
        {
            scenes.RemoveAll(s => s.Key == name);
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int sceneBuildIndex) { Queue(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Queue(IndexOf(sceneName)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { Queue(sceneBuildIndex); return pendingOp = new AsyncOperation(); }

        internal static bool IsLoading { get { return pending >= 0; } }

        static int IndexOf(string name)
        {
            int i = scenes.FindIndex(s => s.Key == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

        static void Queue(int index)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded."); return; }
            pending = index;
        }

        internal static void ClearPending() { pending = -1; pendingOp = null; }

        internal static void LoadPending()
        {
            if (pending < 0) return;
            int index = pending;
            AsyncOperation op = pendingOp;
            ClearPending();
            active = new Scene { name = scenes[index].Key, buildIndex = index };
            Debug.Log("Loading scene " + active.name);
            Engine.LoadScene(scenes[index].Value);
            if (op != null) op.isDone = true;
        }
    }
}
