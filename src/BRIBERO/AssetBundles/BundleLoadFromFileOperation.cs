using System.Collections.Generic;
using UnityEngine;

namespace BRIBERO.AssetBundles
{
    public class BundleLoadFromFileOperation : BundleLoadOperation
    {
        private AssetBundleCreateRequest m_request;

        private Dictionary<string, AssetBundle> m_loadedBundles;
        private string m_bundleName;

        private bool m_done;

        public BundleLoadFromFileOperation(string path, string bundleName, Dictionary<string, AssetBundle> loadedBundles)
        {
            m_bundleName = bundleName;
            m_loadedBundles = loadedBundles;

            m_request = AssetBundle.LoadFromFileAsync(path);
        }

        public override bool Update()
        {
            return false;
        }

        /// <summary>
        /// The bundle is added to the shared dictionary once, the first time IsDone is polled after
        /// the request finishes. It only appears there if someone polls. A second load of the same
        /// name, begun before the first was done, leaves the first one's bundle there.
        /// </summary>
        public override bool IsDone()
        {
            if (m_request.isDone && !m_done)
            {
                m_loadedBundles.TryAdd(m_bundleName, m_request.assetBundle);

                m_done = true;
            }

            return m_done;
        }

        public override float Progress()
        {
            return m_request.progress;
        }
    }
}
