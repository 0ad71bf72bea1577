// Stand-in for the Unity engine (UnityEngine): Resources, loading the assets that AssetRegistry holds (registered by
// the host, or text files under its RootFolder). Load<T> of a component type gives that component of a prefab.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            return AssetRegistry.At(path).Select(a => As(a, systemTypeInstance)).FirstOrDefault(a => a != null);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return AssetRegistry.Under(path).Select(a => As(a, systemTypeInstance)).Where(a => a != null).Distinct().ToArray();
        }

        /// <summary>Loads at once: the request is done when returned.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }

        static Object As(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
