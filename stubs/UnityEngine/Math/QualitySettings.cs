// Stand-in for the Unity engine (UnityEngine): QualitySettings, kept as plain values (nothing is rendered).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = 5;

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { if (index >= 0 && index < names.Length) level = index; }
    }
}
