// Stand-in for the Unity engine (UnityEngine): SystemInfo, DeviceType. Machine facts come from .NET where it has them;
// there is no graphics device, so the graphics values are those of Unity's null device.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit");
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        /// <summary>
        /// Memory the .NET GC may use, in MB, which limits can set below the installed RAM Unity
        /// reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = SHA1.Create();
                // This hashes the user name too, so ids differ per account on one device.
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName + "/" + RuntimeInformation.OSDescription));
                return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                        foreach (var line in File.ReadLines("/proc/cpuinfo"))
                            if (line.StartsWith("model name")) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                // Without /proc/cpuinfo this gives only the architecture, not Unity's CPU model
                // name.
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 16384;
    }
}
