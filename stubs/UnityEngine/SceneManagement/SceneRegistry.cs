// Stand-in for the Unity engine (UnityEngine.SceneManagement), host side: the scenes of the build, each a name and an
// action that creates its GameObjects. Registration order gives the build index. Not a Unity API.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneRegistry
    {
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();

        /// <summary>Adds a scene to the build (or replaces the build action of a scene of that name).</summary>
        public static void Register(string name, Action build)
        {
            int index = IndexOf(name);
            if (index >= 0) scenes[index] = new KeyValuePair<string, Action>(name, build);
            else scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Wakes the roots of a scene being loaded as Unity does: they become active all together (each as its
        /// activeSelf was), then Awake and OnEnable run root by root. The roots must have no parent and be inactive.</summary>
        public static void Wake(IList<GameObject> roots, IList<bool> active)
        {
            for (int i = 0; i < roots.Count; i++) roots[i].m_ActiveSelf = active[i];
            for (int i = 0; i < roots.Count; i++) if (active[i] && roots[i].activeInHierarchy) roots[i].ActivateHierarchy();
        }

        /// <summary>Forgets the loaded scenes (after EngineLoop.Reset): the registered scenes stay.</summary>
        public static void ResetLoaded() { SceneManager.ResetLoaded(); }

        /// <summary>The build index of a scene, by name or by path ("Assets/Scenes/Name.unity"); -1 if absent.</summary>
        internal static int IndexOf(string nameOrPath)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(nameOrPath ?? "");
            return scenes.FindIndex(s => s.Key == nameOrPath || s.Key == name);
        }
    }
}
