// Stand-in for the Unity engine (UnityEngine): Screen, Resolution, FullScreenMode. There is no display: the values are
// kept as set (default 1920x1080 at 60 Hz, full-screen window) and SetResolution stores what it is given. As Unity
// does, the size and mode set are the window's at the next launch (kept in screen.txt beside the saves).
using System;
using System.IO;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        static Screen()
        {
            string[] kept = File.Exists(KeptFile) ? File.ReadAllText(KeptFile).Split(' ') : new string[0];
            if (kept.Length == 3) { width = int.Parse(kept[0]); height = int.Parse(kept[1]); fullScreenMode = (FullScreenMode)int.Parse(kept[2]); }
        }

        static string KeptFile => Path.Combine(Application.persistentDataPath, "screen.txt");

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
            File.WriteAllText(KeptFile, $"{width} {height} {(int)fullscreenMode}");
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);
    }
}
