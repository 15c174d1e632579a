/*
 * Shares one asynchronous texture load per asset definition among every TextureAsset created for
 * it, through a static table guarded by a lock. The constructor reuses the table entry or starts a
 * load through BundleManager, then adds a user. Finished drops a user and removes the entry once
 * no users remain, and the finalizer calls it too. After Finished the instance reports progress 1,
 * done, and a null texture.
 */
using System.Collections.Generic;
using UnityEngine;
using BRIBERO.AssetBundles;

public class TextureAsset
{
    private string m_assetDefinition;
    private LoadOperation m_loadOperation;

    public TextureAsset(string assetDefinition)
    {
        LoadOperation loadOperation;
        lock (ms_loadOperations)
        {
            if (ms_loadOperations.TryGetValue(assetDefinition, out loadOperation) == false)
            {
                loadOperation = new LoadOperation();
                loadOperation.m_bundleLoadOperation = BundleManager.Instance.LoadAssetAsync<Texture>(assetDefinition, true);
                
                ms_loadOperations.Add(assetDefinition, loadOperation);
            }

            // The count rises whether or not the entry is new, so two instances for one definition
            // give 2, and the entry survives the first Finished.
            ++loadOperation.m_useCount;
        }

        m_assetDefinition = assetDefinition;
        m_loadOperation = loadOperation;
    }

    ~TextureAsset()
    {
        Finished();
    }

    public float Progress()
    {
        if (m_loadOperation != null)
        {
            return m_loadOperation.m_bundleLoadOperation.Progress();
        }

        return 1.0f;
    }

    public bool IsDone()
    {
        return m_loadOperation == null || m_loadOperation.m_bundleLoadOperation == null || m_loadOperation.m_bundleLoadOperation.IsDone();
    }
    
    public Texture GetAsset()
    {
        if (m_loadOperation != null && m_loadOperation.m_bundleLoadOperation != null)
        {
            return m_loadOperation.m_bundleLoadOperation.GetAsset();
        }

        return null;
    }

    public void Finished()
    {
        if (m_loadOperation != null)
        {
            lock (ms_loadOperations)
            {
                // With a count of 2, the first call leaves 1 and keeps the entry; the second
                // reaches 0 and removes it.
                if (m_loadOperation.Finished(m_assetDefinition) == true)
                {
                    ms_loadOperations.Remove(m_assetDefinition);
                }
            }

            // Clearing these makes later calls, including the one from the finalizer, do nothing.
            m_assetDefinition = string.Empty;
            m_loadOperation = null;
        }
    }

    private class LoadOperation
    {
        public BundleLoadAssetOperation<Texture> m_bundleLoadOperation;
        public int m_useCount;

        public bool Finished(string assetDefinition)
        {
            // The count never drops below zero, so extra calls keep returning true.
            if (m_useCount > 0)
            {
                --m_useCount;
            }

            return m_useCount == 0;
        }
    }

    private static Dictionary<string, LoadOperation> ms_loadOperations = new Dictionary<string, LoadOperation>();
}
