// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, loading the scenes that the host put in
// SceneRegistry. A load runs at once (an async load returns an operation already done). Each root GameObject belongs
// to the scene that was being built when it was made, else to the scene active then; DontDestroyOnLoad roots to the
// "DontDestroyOnLoad" scene; prefabs registered in AssetRegistry to none.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal const int AssetHandle = -1;

        internal sealed class SceneData { public int handle; public string name; public int buildIndex; public bool loaded; }

        static readonly List<SceneData> all = new List<SceneData>();
        static int activeHandle, dontDestroyHandle, buildingHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData Data(int handle) { return handle > 0 && handle <= all.Count ? all[handle - 1] : null; }

        static SceneData NewScene(string name, int buildIndex)
        {
            var data = new SceneData { handle = all.Count + 1, name = name, buildIndex = buildIndex };
            all.Add(data);
            return data;
        }

        /// <summary>The active scene; before any load, an unnamed scene that holds what the host made.</summary>
        static int Active
        {
            get
            {
                if (activeHandle == 0) { var d = NewScene("", -1); d.loaded = true; activeHandle = d.handle; }
                return activeHandle;
            }
        }

        internal static int HandleOf(GameObject go)
        {
            GameObject root = go.transform.root.gameObject;
            if (root.m_SceneHandle == AssetHandle) return 0;
            if (root.m_DontDestroyOnLoad)
            {
                if (dontDestroyHandle == 0) { var d = NewScene("DontDestroyOnLoad", -1); d.loaded = true; dontDestroyHandle = d.handle; }
                return dontDestroyHandle;
            }
            if (root.m_SceneHandle != 0) return root.m_SceneHandle;
            return buildingHandle != 0 ? buildingHandle : Active;
        }

        /// <summary>Gives the roots that have no scene yet the scene they were made in.</summary>
        static void Stamp(int handle)
        {
            foreach (var go in Object.live.OfType<GameObject>().ToList())
                if (go.m_SceneHandle == 0 && !go.m_Destroyed && go.transform.parent is null) go.m_SceneHandle = handle;
        }

        internal static void ResetLoaded() { all.Clear(); activeHandle = dontDestroyHandle = buildingHandle = 0; }

        /// <summary>The loaded scenes, in the order they were loaded.</summary>
        public static int sceneCount { get { return all.Count(s => s.loaded); } }
        public static Scene GetSceneAt(int index) { return new Scene(all.Where(s => s.loaded).ElementAt(index).handle); }

        public static Scene GetActiveScene() { return new Scene(Active); }

        /// <summary>A loaded scene of that name (or path), else an invalid scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            string shortName = System.IO.Path.GetFileNameWithoutExtension(name ?? "");
            var d = all.LastOrDefault(s => s.loaded && (s.name == name || s.name == shortName));
            return new Scene(d?.handle ?? 0);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(Index(sceneName), mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(Index(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(Index(sceneName), mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Load(Index(sceneBuildIndex), mode); }

        static int Index(string sceneName)
        {
            int index = SceneRegistry.IndexOf(sceneName);
            if (index < 0)
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return index;
        }

        static int Index(int buildIndex)
        {
            if (buildIndex >= 0 && buildIndex < SceneRegistry.scenes.Count) return buildIndex;
            Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return -1;
        }

        /// <summary>Loads a registered scene: Single unloads the loaded scenes first (destroying their roots) and
        /// makes the new one active. Returns the finished operation, or null when there is no such scene.</summary>
        static AsyncOperation Load(int index, LoadSceneMode mode)
        {
            if (index < 0) return null;
            var entry = SceneRegistry.scenes[index];
            Stamp(Active);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in all.Where(s => s.loaded && s.handle != dontDestroyHandle).ToList())
                {
                    foreach (var go in new Scene(d.handle).GetRootGameObjects()) Object.DestroyImmediate(go);
                    d.loaded = false;
                }
            }
            var data = NewScene(entry.Key, index);
            if (mode == LoadSceneMode.Single) { activeHandle = data.handle; Time.timeSinceLevelLoad = 0f; }
            int previous = buildingHandle;
            buildingHandle = data.handle;
            try { entry.Value?.Invoke(); }
            finally { Stamp(data.handle); buildingHandle = previous; }
            data.loaded = true;
            sceneLoaded?.Invoke(new Scene(data.handle), mode);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
