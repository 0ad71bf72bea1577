// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene, a handle on a loaded (or once loaded) scene.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        SceneManager.SceneData data { get { return SceneManager.Data(handle); } }

        public string name { get { return data?.name; } }
        public int buildIndex { get { return data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return data?.loaded ?? false; } }
        public bool IsValid() { return data != null; }

        /// <summary>The root GameObjects of the scene, in the order they were made.</summary>
        public GameObject[] GetRootGameObjects()
        {
            if (!IsValid()) throw new ArgumentException("The scene is invalid.");
            if (!isLoaded) throw new ArgumentException("The scene is not loaded.");
            int h = handle;
            return Object.live.OfType<GameObject>().Where(g => !g.m_Destroyed && g.transform.parent is null && SceneManager.HandleOf(g) == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }
}
