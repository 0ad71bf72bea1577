// Stand-in for the Unity engine (UnityEngine): Application, the player's paths, platform and quitting. The paths come
// from ApplicationHost (set by the host), else from the environment variables TRIBECODE_PERSISTENT_DATA and
// TRIBECODE_DATA, else from folders under the working directory.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The folder for saves and settings; made if missing, as Unity does.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = ApplicationHost.PersistentDataPath ?? Env("TRIBECODE_PERSISTENT_DATA") ?? Under("PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return ApplicationHost.DataPath ?? Env("TRIBECODE_DATA") ?? Under("Data"); } }

        public static string streamingAssetsPath { get { return ApplicationHost.StreamingAssetsPath ?? dataPath + "/StreamingAssets"; } }

        static string Env(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value).Replace('\\', '/');
        }

        static string Under(string folder) { return Path.Combine(Directory.GetCurrentDirectory(), folder).Replace('\\', '/'); }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get { return ApplicationHost.IsFocused; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string unityVersion { get { return "2021.3.16f1"; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Opens nothing here: the address is logged and kept in ApplicationHost.OpenedURLs.</summary>
        public static void OpenURL(string url)
        {
            ApplicationHost.OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, then tells the host to stop (EngineLoop.QuitRequested).</summary>
        public static void Quit()
        {
            EngineLoop.SendToAll("OnApplicationQuit");
            EngineLoop.QuitRequested = true;
        }

        public static void Quit(int exitCode) { Quit(); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, Switch = 32
    }
}
