// Stand-in for the Unity editor API (UnityEditor): EditorUtility and AssetDatabase as the CSV design-data importer
// calls them (inside its #if UNITY_EDITOR blocks). src/ names the namespace in many files, so it must exist.
// There is no editor here: dirty objects are remembered until SaveAssets, progress bars show nothing.
using System.Collections.Generic;

namespace UnityEditor
{
    public static class EditorUtility
    {
        internal static readonly HashSet<UnityEngine.Object> dirty = new HashSet<UnityEngine.Object>();

        public static void SetDirty(UnityEngine.Object target) { if (target != null) dirty.Add(target); }
        public static bool IsDirty(UnityEngine.Object target) { return dirty.Contains(target); }
        public static void DisplayProgressBar(string title, string info, float progress) { }
        public static void ClearProgressBar() { }
    }

    public static class AssetDatabase
    {
        /// <summary>Nothing is written to disk here: saving only clears the dirty marks.</summary>
        public static void SaveAssets() { EditorUtility.dirty.Clear(); }
    }
}
