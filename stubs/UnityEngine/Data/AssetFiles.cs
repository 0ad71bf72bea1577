// Stand-in for the Unity engine (UnityEngine), host side: the project's .asset and .prefab files, read from JSON under
// AssetRegistry.RootFolder when Resources first asks for them, instead of Unity's own asset format. Not a Unity API.
//   Name.asset:  {"$class": "ElderDefinition", "field": value, ...}  a ScriptableObject: its class, then only the
//                serialized fields that differ from the code's defaults (a field's FormerlySerializedAs names count).
//   Name.prefab: {"name": "...", "active": true, "components": [{"$class": "Button", "field": value}, ...],
//                 "children": [ same form ]}  a GameObject hierarchy ("RectTransform" as a class gives a RectTransform).
// A reference to another asset is its Resources path; in a prefab, "." is the prefab's root and "./A/B" the object at
// that path below it (the field takes that object's component of the field's type). A file is read once: every
// path that names it gives the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class AssetFiles
    {
        internal static readonly string[] Extensions = { ".asset", ".prefab" };

        /// <summary>Called with each object read from a file, once its fields are set: the host fills what the file
        /// leaves unset (the player's wiring rule).</summary>
        public static event Action<Object> Loaded;

        static readonly Dictionary<string, Object> read = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Stack<GameObject> prefabs = new Stack<GameObject>();
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new JsonUtility.UnityFieldsResolver(new PathConverter()),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Error,
        });

        /// <summary>Forgets what was read (AssetRegistry.Clear, or a new RootFolder).</summary>
        internal static void Clear() { read.Clear(); }

        /// <summary>The object of an .asset or .prefab file, read on the first call.</summary>
        internal static Object Read(string file)
        {
            file = Path.GetFullPath(file);
            if (read.TryGetValue(file, out var found) && !(found is null)) return found;
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(file));
                Object result = file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)
                    ? ReadPrefab(file, json)
                    : ReadAsset(file, json);
                Loaded?.Invoke(result);
                return result;
            }
            catch (Exception e)
            {
                Debug.LogError("Asset file " + file + " can't be read: " + e.Message);
                read.Remove(file);
                return null;
            }
        }

        static Object ReadAsset(string file, JObject json)
        {
            Type type = TypeNamed((string)json["$class"], file);
            var asset = (ScriptableObject)Construct(type);
            asset.name = Path.GetFileNameWithoutExtension(file);
            read[file] = asset;
            Populate(json, asset);
            asset.SendCreated();
            return asset;
        }

        /// <summary>A new object as Unity's serializer makes it: with its parameterless constructor when it has one,
        /// else uninitialised, as Object's own constructor leaves it (registered among the live objects).</summary>
        static object Construct(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            object o = RuntimeHelpers.GetUninitializedObject(type);
            typeof(Object).GetConstructor(Type.EmptyTypes).Invoke(o, null);
            return o;
        }

        static Object ReadPrefab(string file, JObject json)
        {
            var root = new GameObject((string)json["name"] ?? Path.GetFileNameWithoutExtension(file));
            root.m_SceneHandle = SceneManagement.SceneManager.AssetHandle;
            read[file] = root;
            var fills = new List<KeyValuePair<JObject, Component>>();
            Build(root, json, fills, file);
            prefabs.Push(root);
            try { foreach (var fill in fills) Populate(fill.Key, fill.Value); }
            finally { prefabs.Pop(); }
            return root;
        }

        static void Build(GameObject go, JObject json, List<KeyValuePair<JObject, Component>> fills, string file)
        {
            foreach (JObject c in json["components"] ?? new JArray())
            {
                Type type = TypeNamed((string)c["$class"], file);
                fills.Add(new KeyValuePair<JObject, Component>(c, go.GetComponent(type) ?? go.AddComponent(type)));
            }
            foreach (JObject child in json["children"] ?? new JArray())
            {
                var childGo = new GameObject((string)child["name"] ?? "GameObject");
                childGo.transform.SetParent(go.transform, false);
                Build(childGo, child, fills, file);
            }
            if (json["active"] != null && !(bool)json["active"]) go.SetActive(false);
        }

        /// <summary>Sets an object's fields from JSON in the asset files' form (references as Resources paths): what the
        /// host sets on scene objects that a scene file would hold.</summary>
        public static void Overwrite(object target, string json) { Populate(JObject.Parse(json), target); }

        static void Populate(JObject json, object target)
        {
            var fields = new JObject(json.Properties().Where(p => !p.Name.StartsWith("$")));
            if (target is Transform) return;
            using (var reader = fields.CreateReader()) serializer.Populate(reader, target);
        }

        static Type TypeNamed(string name, string file)
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidDataException("no $class in " + file);
            if (types.TryGetValue(name, out var type)) return type;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } });
            type = all.Where(t => typeof(Object).IsAssignableFrom(t) && (t.FullName == name || t.Name == name))
                      .OrderBy(t => t.FullName == name ? 0 : 1).FirstOrDefault();
            return types[name] = type ?? throw new InvalidDataException("no class " + name);
        }

        /// <summary>Reads a reference: a Resources path, or a path inside the prefab being read.</summary>
        sealed class PathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                string path = (string)JToken.Load(reader);
                if (string.IsNullOrEmpty(path)) return null;
                if (path != "." && !path.StartsWith("./")) return Resources.Load(path, objectType) ?? Missing(path, objectType);
                Transform t = prefabs.Peek().transform;
                foreach (string part in path.Substring(1).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    t = t.Find(part) ?? throw new InvalidDataException("no object " + path + " in prefab " + prefabs.Peek().name);
                if (objectType.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
                return t.gameObject.GetComponent(objectType) ?? throw new InvalidDataException("no " + objectType.Name + " on " + path);
            }

            static object Missing(string path, Type type) { throw new InvalidDataException("nothing at Resources path " + path + " for " + type.Name); }
        }
    }
}
