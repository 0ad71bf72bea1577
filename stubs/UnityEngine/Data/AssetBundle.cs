// Stand-in for the Unity engine (UnityEngine): AssetBundle. No bundle can be read here (src/ only loads them when its
// USE_ASSET_BUNDLES switch is on): loading one ends, as for an unreadable file, with an error and no bundle.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        AssetBundle() { }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            var request = new AssetBundleCreateRequest();
            request.Complete();
            return request;
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest();
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get { return null; } }
    }

    public class AssetBundleRequest : ResourceRequest
    {
        public Object[] allAssets { get { return new Object[0]; } }
    }
}
