/*
 * Keeps a name-to-bundle dictionary of loaded asset bundles and loads assets from them.
 * LoadBundleAsync picks a file path and hands the shared dictionary to a file load operation,
 * which adds the bundle once it is polled as done. Only then do LoadAssetAsync and LoadAsset find
 * it. Assets are named by a definition string that Utility splits into a bundle name and an asset
 * name, and unloading removes the entry and frees the bundle.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;
using BRIBERO;

namespace BRIBERO.AssetBundles
{
    public class BundleManager : Singleton<BundleManager>
    {
        public string PackageContentPath
        {
            get;
            private set;
        }
        public string ContentPath
        {
            get;
            private set;
        }
        public LogMode ActiveLogMode
        {
            get;
            set;
        }

        /// <summary>
        /// Shared with each BundleLoadFromFileOperation, which inserts into it; the manager itself
        /// only reads and removes entries.
        /// </summary>
        private Dictionary<string, AssetBundle> m_loadedAssetBundles = new Dictionary<string, AssetBundle>();

        private void Log(LogType logType, string text)
        {
            if (logType == LogType.Error)
            {

            }
            else if (ActiveLogMode == LogMode.All && logType == LogType.Warning)
            {

            }
        }

        private void Awake()
        {
            // Downloaded bundles live under persistent data, and packaged ones under streaming
            // assets in a folder per platform.
            ContentPath = Path.Combine(Application.persistentDataPath, "downloadedContent");

            PackageContentPath = Application.streamingAssetsPath + "/AssetBundles/" + Utility.GetPlatformName() + "/";
            ActiveLogMode = LogMode.All;
        }

        public AssetBundle GetLoadedAssetBundle(string assetBundleName)
        {
            AssetBundle bundle = null;
            // A name that is not loaded leaves bundle null, which callers treat as not loaded.
            m_loadedAssetBundles.TryGetValue(assetBundleName, out bundle);

            return bundle;
        }

        public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
        {
            UnloadAssetBundleInternal(assetBundleName, unloadAllLoadedObjects);
        }

        /// <summary>
        /// Frees the memory from the asset bundle and AssetBundles loaded from that bundle will become broken probably
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="unloadAllLoadedObjects">Unloads objects in memory too</param>
        private void UnloadAssetBundleInternal(string assetBundleName, bool unloadAllLoadedObjects)
        {
            AssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
            if (bundle == null)
            {
                Log(LogType.Error, "Tried to unload an asset bundle that is not loaded");

                return;
            }

            // The entry is removed before Unload, so the name counts as not loaded from here on.
            m_loadedAssetBundles.Remove(assetBundleName);
            bundle.Unload(unloadAllLoadedObjects);

            Log(LogType.Info, assetBundleName + " has been unloaded successfully");
        }

        public void UnloadAllAssetBundles()
        {
            // The keys are copied because each unload removes from the dictionary, and changing it
            // while enumerating its keys would throw.
            var keys = new List<string>(m_loadedAssetBundles.Keys);
            foreach (var key in keys)
            {
                UnloadAssetBundle(key, true);
            }
        }

        /// <summary>
        /// Returns null when the bundle is not in the dictionary yet; the verbose flag only
        /// controls the log line.
        /// </summary>
        public BundleLoadAssetOperation<T> LoadAssetAsync<T>(string assetDefinition, bool verbose = true) where T : Object
        {
            if (verbose)
            {
                Log(LogType.Info, "Loading asset (async) " + assetDefinition);
            }

            BundleLoadAssetOperation<T> operation = null;
            var def = Utility.GetAssetDefinitionFromString(assetDefinition);

            AssetBundle bundle = GetLoadedAssetBundle(def.bundleName);

            if (bundle != null)
            {
                operation = new BundleLoadAssetOperationFull<T>(bundle, def.assetName);
            }
            return operation;
        }

        //Don't use it unless you have to
        public T LoadAsset<T>(string assetDefinition) where T : Object
        {
            Log(LogType.Info, "Loading asset (sync) " + assetDefinition);

            var def = Utility.GetAssetDefinitionFromString(assetDefinition);

            AssetBundle bundle = GetLoadedAssetBundle(def.bundleName);

            if (bundle != null)
            {
                // This blocks until the asset is read; a missing asset or a type mismatch gives
                // null.
                var result = bundle.LoadAsset<T>(def.assetName);
                return result;
            }

            return null;
        }

        public AsyncOperation LoadLevelAsync(string levelName, bool isAdditive)
        {
            // Only forwards to SceneManager; a scene kept in a bundle needs that bundle loaded
            // first.
            if (isAdditive)
                return SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
            else
                return SceneManager.LoadSceneAsync(levelName);
        }

        public BundleLoadOperation LoadBundleAsync(string assetBundleName)
        {
            Log(LogType.Info, string.Format("Loading Asset Bundle {0}.", assetBundleName));

            AssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
            // A bundle already loaded is refused; one still loading is loaded again, and the first
            // operation to report done keeps its bundle.
            if (bundle != null)
            {
                Log(LogType.Error, "Asset bundle \"" + assetBundleName + "\" is already loaded!");
                return null;
            }

            // Construct complete path
            var path = Path.Combine(ContentPath, assetBundleName);

            // First check the path where we'll download latest version
            // Then check the asset bundles we come with the app
            if (!Utility.IsFileInsideAndroidPak(PackageContentPath) && !File.Exists(path))
            {
                // Reached when the downloaded copy is missing and the Utility check on the package
                // path returns false; otherwise the downloaded path is kept.
                path = Path.Combine(PackageContentPath, assetBundleName);
            }

            // The returned operation must be polled until IsDone for the bundle to become visible
            // to GetLoadedAssetBundle.
            return new BundleLoadFromFileOperation(path, assetBundleName, m_loadedAssetBundles);
        }

        public enum LogMode
        {
            All,
            JustErrors
        }

        public enum LogType
        {
            Info,
            Warning,
            Error
        }
    }
}
