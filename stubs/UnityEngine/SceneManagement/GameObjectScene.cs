// Stand-in for the Unity engine (UnityEngine): GameObject.scene, the scene a GameObject belongs to (see SceneManager).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        /// <summary>0: not yet given a scene; SceneManager.AssetHandle: a prefab; else the scene's handle.</summary>
        [NonSerialized] internal int m_SceneHandle;

        public Scene scene { get { return new Scene(SceneManager.HandleOf(this)); } }
    }
}
