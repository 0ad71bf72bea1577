// Stand-in for the Unity engine (UnityEngine), host side: the project's assets that Resources loads. The host (or the
// UnityEditor stand-in's importers) registers assets under the path Resources.Load takes; text files under RootFolder
// load as TextAssets. Not a Unity API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class AssetRegistry
    {
        static readonly List<KeyValuePair<string, Object>> entries = new List<KeyValuePair<string, Object>>();
        static readonly Dictionary<string, TextAsset> files = new Dictionary<string, TextAsset>();
        static readonly string[] textExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static string m_RootFolder;

        /// <summary>The folder that stands for Assets/Resources (default: Application.dataPath + "/Resources").</summary>
        public static string RootFolder
        {
            get { return m_RootFolder ?? Application.dataPath + "/Resources"; }
            set { m_RootFolder = value; files.Clear(); AssetFiles.Clear(); }
        }

        /// <summary>Registers an asset under a Resources path (as Resources.Load takes it: no extension). An asset without
        /// a name takes the last part of the path. A GameObject registered here is a prefab: it belongs to no scene.</summary>
        public static void Register(string resourcesPath, Object asset)
        {
            if (asset is null) throw new ArgumentNullException(nameof(asset));
            string key = Key(resourcesPath);
            if (string.IsNullOrEmpty(asset.name)) asset.name = key.Substring(key.LastIndexOf('/') + 1);
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (!(go is null))
            {
                GameObject root = go.transform.root.gameObject;
                bool wasActive = root.activeInHierarchy;
                root.m_SceneHandle = SceneManagement.SceneManager.AssetHandle;
                if (wasActive) root.DeactivateHierarchy();
            }
            if (!entries.Any(e => e.Key == key && ReferenceEquals(e.Value, asset))) entries.Add(new KeyValuePair<string, Object>(key, asset));
        }

        /// <summary>Forgets every registered asset and cached file.</summary>
        public static void Clear() { entries.Clear(); files.Clear(); AssetFiles.Clear(); }

        internal static string Key(string path) { return (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant(); }

        /// <summary>The assets at a path: those registered there, else the text file of that name.</summary>
        internal static IEnumerable<Object> At(string path)
        {
            string key = Key(path);
            bool found = false;
            foreach (var e in entries.ToArray())
                if (e.Key == key && e.Value) { found = true; yield return e.Value; }
            if (found) yield break;
            foreach (string ext in AssetFiles.Extensions)
            {
                string file = Path.Combine(RootFolder, path.Trim('/', '\\') + ext);
                if (File.Exists(file)) { Object asset = AssetFiles.Read(file); if (asset) yield return asset; yield break; }
            }
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(RootFolder, path.Trim('/', '\\') + ext);
                if (File.Exists(file)) { yield return FileAsset(file); yield break; }
            }
        }

        /// <summary>The assets at a path or in the folder of that path and its subfolders.</summary>
        internal static IEnumerable<Object> Under(string path)
        {
            string key = Key(path);
            Func<string, bool> inside = k => key.Length == 0 || k == key || k.StartsWith(key + "/", StringComparison.Ordinal);
            var keys = new HashSet<string>();
            foreach (var e in entries.ToArray())
                if (inside(e.Key) && e.Value) { keys.Add(e.Key); yield return e.Value; }

            string root = Path.GetFullPath(RootFolder);
            string dir = Path.Combine(root, path.Trim('/', '\\'));
            var found = new List<string>();
            if (Directory.Exists(dir)) found.AddRange(Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories));
            foreach (string ext in textExtensions) if (File.Exists(dir + ext)) found.Add(dir + ext);
            foreach (string ext in AssetFiles.Extensions) if (File.Exists(dir + ext)) found.Add(dir + ext);
            foreach (string file in found.OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = Path.GetRelativePath(root, file), ext = Path.GetExtension(file).ToLowerInvariant();
                if (keys.Contains(Key(relative.Substring(0, relative.Length - ext.Length)))) continue;
                if (AssetFiles.Extensions.Contains(ext)) { Object asset = AssetFiles.Read(file); if (asset) yield return asset; }
                else if (textExtensions.Contains(ext)) yield return FileAsset(file);
            }
        }

        static TextAsset FileAsset(string file)
        {
            file = Path.GetFullPath(file);
            if (!files.TryGetValue(file, out var asset) || !asset) files[file] = asset = TextAsset.FromFile(file);
            return asset;
        }
    }
}
