// Stand-in for the Unity engine (UnityEngine), host side: what the host (player/ or a test) sets for Application.
// Not a Unity API.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class ApplicationHost
    {
        /// <summary>Application.persistentDataPath, when set (else TRIBECODE_PERSISTENT_DATA, else ./PersistentData).</summary>
        public static string PersistentDataPath { get; set; }
        /// <summary>Application.dataPath, when set (else TRIBECODE_DATA, else ./Data).</summary>
        public static string DataPath { get; set; }
        /// <summary>Application.streamingAssetsPath, when set (else dataPath + "/StreamingAssets").</summary>
        public static string StreamingAssetsPath { get; set; }
        /// <summary>Application.isFocused.</summary>
        public static bool IsFocused { get; set; } = true;
        /// <summary>The addresses given to Application.OpenURL, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
    }
}
