/*
 * Adds a typed result to a bundle load operation: callers poll or yield until IsDone, then call
 * GetAsset. The simulation variant holds a ready object and reports itself done at once with full
 * progress. The full variant starts an asynchronous load of the named asset from a bundle when it
 * is constructed, and reports that request's state.
 */
using UnityEngine;

namespace BRIBERO.AssetBundles
{
    public abstract class BundleLoadAssetOperation<T> : BundleLoadOperation where T : Object
    {
        public abstract T GetAsset();
    }

    public class BundleLoadAssetOperationSimulation<T> : BundleLoadAssetOperation<T> where T : Object
    {
        private Object m_simulatedObject;

        public BundleLoadAssetOperationSimulation(Object simulatedObject)
        {
            m_simulatedObject = simulatedObject;
        }

        public override T GetAsset()
        {
            // The as cast yields null when the stored object is not a T.
            return m_simulatedObject as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return true;
        }

        public override float Progress()
        {
            return 1.0f;
        }
    }

    public class BundleLoadAssetOperationFull<T> : BundleLoadAssetOperation<T> where T : Object
    {
        protected AssetBundleRequest m_request;

        public BundleLoadAssetOperationFull(AssetBundle bundle, string assetName)
        {
            m_request = bundle.LoadAssetAsync<T>(assetName);
        }

        public override T GetAsset()
        {
            // Returns null until the request has finished, so read the asset only after IsDone is
            // true.
            if (m_request != null && m_request.isDone)
            {
                return m_request.asset as T;
            }

            return null;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return m_request.isDone;
        }

        public override float Progress()
        {
            return m_request.progress;
        }
    }
}
