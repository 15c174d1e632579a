/*
 * Loads a named GameObject asset from bundles as a coroutine and keeps it, along with its
 * LoadedObjectCache component, in lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using BRIBERO.AssetBundles;

public class ObjectCacheManager : MonoBehaviour
{
	[SerializeField]
	private List<LoadedObjectCache> m_caches = new List<LoadedObjectCache>();
	[SerializeField]
	private List<GameObject> m_objects = new List<GameObject>();
	
	public IEnumerator Load(string objectName)
	{
		var loadOperation = Singleton<BundleManager>.Instance.LoadAssetAsync<GameObject>(objectName, false);
		if (loadOperation != null)
		{
			yield return loadOperation;

			GameObject go = loadOperation.GetAsset();
			if ( go != null)
			{			
				// GetComponent returns null when the asset has no LoadedObjectCache, so a null
				// entry can be added here.
				m_caches.Add(go.GetComponent<LoadedObjectCache>());
				m_objects.Add(go);
			}
		}
		yield return null;
	}
}
