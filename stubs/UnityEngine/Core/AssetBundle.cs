// Stand-in for UnityEngine (engine core): AssetBundle and its requests; named bundles that hold no assets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();

        AssetBundle(string name) { m_name = name; s_loaded.Add(this); }

        public bool isStreamedSceneAssetBundle => false;

        internal static AssetBundle Named(string name) => new AssetBundle(name);
        /// <summary>
        /// Never opens the file: any path, even a missing one, gives a bundle named after its file
        /// name, where Unity returns null; the crc and offset overloads ignore those arguments.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => new AssetBundle(Path.GetFileName(path));
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => LoadFromFile(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) => LoadFromFileAsync(path);
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle("memory");
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (AssetBundle b in s_loaded.ToArray()) b.Unload(unloadAllObjects); }

        /// <summary>
        /// Every lookup finds nothing whatever the name: Contains is false, LoadAsset is null and
        /// the list methods are empty, unlike a real bundle.
        /// </summary>
        public bool Contains(string name) => false;
        public Object LoadAsset(string name) => null;
        public Object LoadAsset(string name, Type type) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest();
        public Object[] LoadAllAssets() => new Object[0];
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public Object[] LoadAllAssets(Type type) => new Object[0];
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest();
        public Object[] LoadAssetWithSubAssets(string name) => new Object[0];
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { s_loaded.Remove(this); m_destroyed = true; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(true) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest() : base(true) { }
        public Object asset => null;
        public Object[] allAssets => new Object[0];
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() => new string[0];
        public string[] GetAllAssetBundlesWithVariant() => new string[0];
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
        public string[] GetDirectDependencies(string assetBundleName) => new string[0];
        public Hash128 GetAssetBundleHash(string assetBundleName) => default;
    }
}
