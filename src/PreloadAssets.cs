/*
 * Loads game objects and materials from asset bundles through shared, reference-counted load
 * operations. GameObjectAsset and MaterialAsset each keep a static table keyed by asset
 * definition. Creating a handle starts a bundle load the first time a definition is seen and
 * otherwise joins the running load, adding one use. Finished removes that use and drops the table
 * entry at zero. PreloadAssets collects definitions, makes one handle per entry in Preload,
 * reports done once every handle is done, and releases them all in Finished.
 */
using System.Collections.Generic;
using BundleManager = BRIBERO.Singleton<BRIBERO.AssetBundles.BundleManager>;

public class GameObjectAsset
{
	private string m_assetDefinition;
	private LoadOperation m_loadOperation;
	
	/// <summary>
	/// Each entry lives from the first handle built for its definition until its use count falls to
	/// zero.
	/// </summary>
	private static Dictionary<string, LoadOperation> ms_loadOperations = new Dictionary<string, LoadOperation>();

	public GameObjectAsset(string assetDefinition)
	{
		LoadOperation op;
		lock (ms_loadOperations) {
			if (!ms_loadOperations.TryGetValue(assetDefinition, out op)) {
				op = new LoadOperation();
				op.m_bundleLoadOperation = BundleManager.Instance.LoadAssetAsync<UnityEngine.GameObject>(assetDefinition, true);
				ms_loadOperations.Add(assetDefinition, op);
			}
			// Counted for new and reused operations alike, so two handles for one definition give
			// a count of 2 and need two Finished calls before the entry goes.
			op.m_useCount++;
		}

		m_assetDefinition = assetDefinition;
		m_loadOperation = op;
	}
	/// <summary>
	/// The finalizer runs on the GC thread; the static dictionary is locked, but callers should
	/// still call Finished themselves.
	/// </summary>
	~GameObjectAsset()
	{
		Finished();
	}
	public float Progress()
	{
		// A released handle reports full progress and done, and its GetAsset gives null.
		return m_loadOperation != null && m_loadOperation.m_bundleLoadOperation != null ? m_loadOperation.m_bundleLoadOperation.Progress() : 1f;
	}
	public bool IsDone()
	{
		return m_loadOperation == null || m_loadOperation.m_bundleLoadOperation == null || m_loadOperation.m_bundleLoadOperation.IsDone();
	}
	public UnityEngine.GameObject GetAsset()
	{
		return m_loadOperation != null && m_loadOperation.m_bundleLoadOperation != null ? m_loadOperation.m_bundleLoadOperation.GetAsset() : null;
	}
	public void Finished()
	{
		// Clearing m_loadOperation turns later calls, the finalizer's included, into no-ops, so a
		// handle gives back its use at most once.
		if (m_loadOperation != null) {
			lock (ms_loadOperations) {
				// After removal, the next handle for this definition starts a fresh bundle load.
				if (m_loadOperation.Finished(m_assetDefinition))
					ms_loadOperations.Remove(m_assetDefinition);
			}

			m_assetDefinition = string.Empty;
			m_loadOperation = null;
		}
	}

	private class LoadOperation
	{
		public		BRIBERO.AssetBundles.BundleLoadAssetOperation<UnityEngine.GameObject>	m_bundleLoadOperation;
		public int m_useCount;
	
		public bool Finished(string assetDefinition)
		{
			// The count never drops below zero; the result is true once no uses remain.
			if (m_useCount > 0)
				m_useCount--;

			return m_useCount == 0;
		}
	}
}
public class MaterialAsset
{
	private string m_assetDefinition;
	private LoadOperation m_loadOperation;
	
	/// <summary>
	/// Kept apart from GameObjectAsset's table, so a game object and a material with the same
	/// definition string are loaded and counted separately.
	/// </summary>
	private static Dictionary<string, LoadOperation> ms_loadOperations = new Dictionary<string, LoadOperation>();

	public MaterialAsset(string assetDefinition)
	{
		LoadOperation op;
		lock (ms_loadOperations) {
			if (!ms_loadOperations.TryGetValue(assetDefinition, out op)) {
				op = new LoadOperation();
				op.m_bundleLoadOperation = BundleManager.Instance.LoadAssetAsync<UnityEngine.Material>(assetDefinition, true);
				ms_loadOperations.Add(assetDefinition, op);
			}
			op.m_useCount++;
		}

		m_assetDefinition = assetDefinition;
		m_loadOperation = op;
	}
	~MaterialAsset()
	{
		Finished();
	}
	public float Progress()
	{
		return m_loadOperation != null ? m_loadOperation.m_bundleLoadOperation.Progress() : 1f;
	}
	public bool IsDone()
	{
		return m_loadOperation == null || m_loadOperation.m_bundleLoadOperation == null || m_loadOperation.m_bundleLoadOperation.IsDone();
	}
	public UnityEngine.Material GetAsset()
	{
		return m_loadOperation != null && m_loadOperation.m_bundleLoadOperation != null ? m_loadOperation.m_bundleLoadOperation.GetAsset() : null;
	}
	public void Finished()
	{
		if (m_loadOperation != null) {
			lock (ms_loadOperations) {
				if (m_loadOperation.Finished(m_assetDefinition))
					ms_loadOperations.Remove(m_assetDefinition);
			}

			m_assetDefinition = string.Empty;
			m_loadOperation = null;
		}
	}

	private class LoadOperation
	{
		public			BRIBERO.AssetBundles.BundleLoadAssetOperation<UnityEngine.Material>	m_bundleLoadOperation;
		public int m_useCount;
	
		public bool Finished(string assetDefinition)
		{
			if (m_useCount > 0)
				m_useCount--;

			return m_useCount == 0;
		}
	}
}
public class PreloadAssets
{
	private List<string> m_gameObjects = new List<string>();
	private List<string> m_materials = new List<string>();

	private List<GameObjectAsset> m_gameObjectAssets = new List<GameObjectAsset>();
	private List<MaterialAsset> m_materialAssets = new List<MaterialAsset>();

	public void AddGameObject(string assetDefinition) {
		// Null and empty definitions are skipped, but duplicates are kept, and each one takes its
		// own handle and use.
		if (!string.IsNullOrEmpty(assetDefinition))
			m_gameObjects.Add(assetDefinition);
	}
	public void AddMaterial(string assetDefinition) {
		if (!string.IsNullOrEmpty(assetDefinition))
			m_materials.Add(assetDefinition);
	}

	public void Preload()
	{
		m_gameObjectAssets.Clear();
		foreach (string gameObject in m_gameObjects)
			m_gameObjectAssets.Add(new GameObjectAsset(gameObject));

		m_materialAssets.Clear();
		foreach (string material in m_materials)
			m_materialAssets.Add(new MaterialAsset(material));
	}
	public bool IsDone()
	{
		foreach (GameObjectAsset asset in m_gameObjectAssets) {
			if (!asset.IsDone())
				return false;
		}
		foreach (MaterialAsset asset in m_materialAssets) {
			if (!asset.IsDone())
				return false;
		}

		// Also true when nothing was preloaded.
		return true;
	}
	public void Finished()
	{
		foreach (GameObjectAsset asset in m_gameObjectAssets)
			asset.Finished();
		// The definition lists are cleared as well, so the next Preload loads nothing until new
		// definitions are added.
		m_gameObjects.Clear();
		m_gameObjectAssets.Clear();
		
		foreach (MaterialAsset asset in m_materialAssets)
			asset.Finished();
		m_materials.Clear();
		m_materialAssets.Clear();
	}
}
