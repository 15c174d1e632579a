/*
 * Defines operations that change a character's look once any assets they need have loaded: a
 * skinned mesh, one material slot, a colour on several renderers, cloth parameters with a mesh, or
 * an attached accessory. Each one implements IEnumerator, with MoveNext true until its loads
 * finish, so a coroutine can yield it to wait. Complete then applies the change through DoSwap and
 * sets the render queue and keywords on the affected renderers' materials. The load-backed
 * operations release their asset handles at the end of DoSwap, whether or not the change was
 * applied.
 */
using System.Collections.Generic;

public abstract class SwapOperation : System.Collections.IEnumerator
{
	public abstract float Progress();
	public abstract bool IsDone();
	public abstract void DoSwap();
	
	/// <summary>
	/// Yielding gives no value; only MoveNext matters to a coroutine waiting on the operation.
	/// </summary>
	public object Current			{ get { return null; } }
	public bool MoveNext			() { return !IsDone(); }
	public void Reset				() { }

	/// <summary>
	/// The renderers whose materials Complete puts on the render queue and layer keywords given.
	/// </summary>
	protected virtual UnityEngine.Renderer[] SwappedRenderers() { return new UnityEngine.Renderer[0]; }

	// CharacterCustomisation.CompleteSwap's first phase: true while the loads still run.
	public bool PerformAsynchronous	() { return !IsDone(); }
	// Its second phase: true while the operation must wait another frame to complete.
	public bool PerformSynchronous	(int renderQueue, string[] renderLayers) { return !IsDone(); }

	// Set once Complete has run; LocalRenderQueueController frees the operation's layer then.
	public bool IsCompleted { get; private set; }

	/// <summary>
	/// DoSwap runs before the renderers are read, so an accessory renderer created inside DoSwap is
	/// included. Empty material slots are skipped, and a null layer array sets only the queue.
	/// </summary>
	public void Complete(int renderQueue, string[] renderLayers)
	{
		DoSwap();
		IsCompleted = true;
		foreach (UnityEngine.Renderer renderer in SwappedRenderers()) {
			foreach (UnityEngine.Material mat in renderer.sharedMaterials) {
				if (mat == null)
					continue;
				// These are shared materials, so the new queue reaches every renderer that uses
				// the same material.
				mat.renderQueue = renderQueue;
				if (renderLayers != null) {
					foreach (string keyword in renderLayers)
						mat.EnableKeyword(keyword);
				}
			}
		}
	}
}
public class SkinnedMeshSwapOperation : SwapOperation
{
	public UnityEngine.SkinnedMeshRenderer m_targetRenderer;
	public GameObjectAsset m_loadOperation;
	
	/// <summary>
	/// The load starts here, because creating a GameObjectAsset begins or joins the bundle load.
	/// </summary>
	public SkinnedMeshSwapOperation(UnityEngine.SkinnedMeshRenderer targetRenderer, string assetDefinition)
	{
		m_targetRenderer = targetRenderer;
		m_loadOperation = new GameObjectAsset(assetDefinition);
	}
	protected override UnityEngine.Renderer[] SwappedRenderers() { return new UnityEngine.Renderer[] { m_targetRenderer }; }
	
	public override float	Progress()
	{
		return m_loadOperation.Progress();
	}
	public override bool	IsDone()
	{
		return m_loadOperation.IsDone();
	}
	public override void	DoSwap()
	{
		// The loaded prefab is not instantiated; the first skinned mesh renderer under it,
		// inactive ones included, supplies the mesh and bounds. After Finished, IsDone is true and
		// GetAsset is null, so a second call changes nothing.
		if (m_loadOperation.IsDone() && m_loadOperation.GetAsset() != null) {
			UnityEngine.SkinnedMeshRenderer renderer = m_loadOperation.GetAsset().GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>(true);
			if (renderer != null) {
				m_targetRenderer.localBounds = renderer.localBounds;
				m_targetRenderer.sharedMesh = renderer.sharedMesh;
			}
		}
		m_loadOperation.Finished();
	}
}
public class RendererMaterialSwapOperation : SwapOperation
{
	private UnityEngine.Renderer m_targetRenderer;
	private MaterialAsset m_loadOperation;
	private int m_matIndex;
	private bool m_trimMaterialArray;
	
	public RendererMaterialSwapOperation(UnityEngine.Renderer targetRenderer, int matIndex, string assetDefinition, bool trimMaterialArray)
	{
		m_trimMaterialArray = trimMaterialArray;
		m_targetRenderer = targetRenderer;
		m_matIndex = matIndex;
		m_loadOperation = new MaterialAsset(assetDefinition);
	}
	protected override UnityEngine.Renderer[] SwappedRenderers() { return new UnityEngine.Renderer[] { m_targetRenderer }; }
	
	public override float	Progress()
	{
		return m_loadOperation.Progress();
	}
	public override bool	IsDone()
	{
		return m_loadOperation.IsDone();
	}
	public override void	DoSwap()
	{
		if (m_loadOperation.IsDone() && m_loadOperation.GetAsset() != null) {
			UnityEngine.Material[] mats = m_targetRenderer.sharedMaterials;
			// With three materials and index 1, trimming gives a two-slot array that keeps slots 0
			// and 1 before slot 1 is replaced. With index 4 and no trim, a five-slot array copies
			// slots 0 to 2 and leaves slot 3 empty.
			if (m_trimMaterialArray || m_matIndex >= mats.Length) {
				UnityEngine.Material[] trimmedMats = new UnityEngine.Material[m_matIndex + 1];
				for (int i=0; i<mats.Length; i++) {
					if (i >= trimmedMats.Length)
						break;
					trimmedMats[i] = mats[i];
				}
				mats = trimmedMats;
			}
			mats[m_matIndex] = m_loadOperation.GetAsset();
			// The array read from sharedMaterials is a copy, so it must be assigned back for the
			// renderer to change.
			m_targetRenderer.sharedMaterials = mats;
		}
		m_loadOperation.Finished();
	}
}
public class ColourSwapOperation : SwapOperation
{
	private UnityEngine.Renderer[] m_targetRenderers;
	private UnityEngine.Color m_colour;
	private string m_shaderAttributeName;
	
	public ColourSwapOperation(UnityEngine.Renderer[] targetRenderers, UnityEngine.Color colour, string shaderAttributeName)
	{
		m_targetRenderers = targetRenderers;
		m_colour = colour;
		m_shaderAttributeName = shaderAttributeName;
	}
	protected override UnityEngine.Renderer[] SwappedRenderers() { return m_targetRenderers; }
	
	/// <summary>
	/// Nothing loads, so MoveNext is false at once and Complete can run on the first check.
	/// </summary>
	public override float	Progress()
	{
		// static math always loads instantly!
		return 1f;
	}
	public override bool	IsDone()
	{
		// static math always loads instantly!
		return true;
	}
	public override void	DoSwap()
	{
		foreach (UnityEngine.Renderer renderer in m_targetRenderers) {
			// Renderer.materials gives per-renderer material instances, so the colour does not
			// reach other renderers sharing the original material.
			foreach (UnityEngine.Material mat in renderer.materials) {
				mat.SetColor(m_shaderAttributeName, m_colour);
			}
		}
	}
}
public class ClothParametersSwapOperation : SwapOperation
{
	private UnityEngine.GameObject m_newParameters;
	private UnityEngine.GameObject m_currentParameters;
	private UnityEngine.SkinnedMeshRenderer m_targetRenderer;
	private GameObjectAsset m_loadOperationCloth;
	private GameObjectAsset m_loadOperationMesh;
	
	public ClothParametersSwapOperation(UnityEngine.GameObject currentParameters, string assetDefinitionCloth, UnityEngine.SkinnedMeshRenderer targetRenderer, string assetDefinitionMesh)
	{
		m_loadOperationCloth = new GameObjectAsset(assetDefinitionCloth);
		m_currentParameters = currentParameters;
		
		m_loadOperationMesh = new GameObjectAsset(assetDefinitionMesh);
		m_targetRenderer = targetRenderer;
	}
	protected override UnityEngine.Renderer[] SwappedRenderers() { return new UnityEngine.Renderer[] { m_targetRenderer }; }
	
	public override float	Progress()
	{
		// Each load weighs half: a finished cloth load and a half-done mesh load give (1 + 0.5) /
		// 2 = 0.75.
		return (m_loadOperationCloth.Progress() + m_loadOperationMesh.Progress())/2f;
	}
	public override bool	IsDone()
	{
		return (m_loadOperationCloth.IsDone() && m_loadOperationMesh.IsDone());
	}
	public override void	DoSwap()
	{
		// Nothing changes unless both loads finished with assets. The cloth prefab is only
		// recorded by ClothManager.LoadParameters, which caches its components for a later
		// UpdateParameters to copy onto the current object.
		if (m_loadOperationCloth.IsDone() && m_loadOperationCloth.GetAsset() != null && m_loadOperationMesh.IsDone() && m_loadOperationMesh.GetAsset() != null)
		{
			UnityEngine.SkinnedMeshRenderer renderer = m_loadOperationMesh.GetAsset().GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>(true);
            m_targetRenderer.localBounds = renderer.localBounds;
            m_targetRenderer.sharedMesh = renderer.sharedMesh;

            m_newParameters = m_loadOperationCloth.GetAsset();

            ClothManager.LoadParameters(m_currentParameters, m_newParameters);
		}
		m_loadOperationCloth.Finished();
		m_loadOperationMesh.Finished();
	}
}
public class AccessorySwapOperation : SwapOperation
{
	private UnityEngine.GameObject m_previousAccessory;
	private AccessoryPlacement m_placement;
	private string m_accessoryId;
	private int m_layer;
	private UnityEngine.GameObject m_targetJoint;
	private GameObjectAsset m_accessoryOperation;
	private List<MaterialAsset> m_materialOperations = new List<MaterialAsset>();
	private UnityEngine.Renderer m_accessoryRenderer;
	
	public AccessorySwapOperation(UnityEngine.GameObject targetJoint, List<string> materialDefinitions, string meshDefinition, int layer, string accessoryId, AccessoryPlacement placement, UnityEngine.GameObject prevAccessory)
	{
		m_previousAccessory = prevAccessory;
		m_placement = placement;
		m_accessoryId = accessoryId;
		m_layer = layer;
		m_targetJoint = targetJoint;
		m_accessoryOperation = new GameObjectAsset(meshDefinition);
		foreach (string materialDefinition in materialDefinitions)
			m_materialOperations.Add(new MaterialAsset(materialDefinition));
	}
	// The new accessory's renderer, once DoSwap has put it on the joint.
	protected override UnityEngine.Renderer[] SwappedRenderers() { return m_accessoryRenderer == null ? new UnityEngine.Renderer[0] : new UnityEngine.Renderer[] { m_accessoryRenderer }; }

	public override float	Progress()
	{
		// The mesh and each material count equally: a finished mesh with materials at 0.5 and 0
		// gives 1.5 / 3 = 0.5.
		float progress = m_accessoryOperation.Progress();
		float pogressCount = 1f;
		foreach (MaterialAsset materialOperation in m_materialOperations) {
			progress += materialOperation.Progress();
			pogressCount += 1f;
		}
		return progress/pogressCount;
	}
	public override bool	IsDone()
	{
		foreach (MaterialAsset materialOperation in m_materialOperations) {
			if (!materialOperation.IsDone())
				return false;
		}
		return m_accessoryOperation.IsDone();
	}
	public override void	DoSwap()
	{
		// One material that failed to load blocks the whole swap and leaves the previous accessory
		// in place. An empty material list counts as found.
		bool matsFound = true;
		foreach (MaterialAsset materialOperation in m_materialOperations) {
			if(materialOperation.GetAsset() == null) {
				matsFound = false;
				break;
			}
		}

		if (IsDone() && matsFound) {
			if (m_previousAccessory != null) {
				UnityEngine.Object.Destroy(m_previousAccessory);
			}
			UnityEngine.GameObject newAccessory = UnityEngine.Object.Instantiate(m_accessoryOperation.GetAsset(), UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
			// Passing false keeps the prefab's local position and rotation, now measured relative
			// to the joint.
			newAccessory.transform.SetParent(m_targetJoint.transform, false);
			UnityEngine.Renderer accessoryRenderer = newAccessory.GetComponentInChildren(typeof(UnityEngine.Renderer)) as UnityEngine.Renderer;
			if (accessoryRenderer == null) accessoryRenderer = newAccessory.GetComponent(typeof(UnityEngine.Renderer)) as UnityEngine.Renderer;
			accessoryRenderer.receiveShadows = false;
			// Only the new root object's layer is set; its children keep the prefab's layers.
			newAccessory.layer = m_layer;
			List<UnityEngine.Material> mats = new List<UnityEngine.Material>();
			foreach (MaterialAsset materialOperation in m_materialOperations) {
				mats.Add(materialOperation.GetAsset());
			}
			// Materials go on in the order their definitions were given, replacing every slot of
			// the renderer.
			accessoryRenderer.materials = mats.ToArray();
			m_accessoryRenderer = accessoryRenderer;
			
			{	// store id and placement for this accessory
				AccessoryIdHolder holder = newAccessory.AddComponent<AccessoryIdHolder>();
				holder.m_placement = m_placement;
				holder.m_id = m_accessoryId;
			}
		}
		m_accessoryOperation.Finished();
		foreach (MaterialAsset materialOperation in m_materialOperations) {
			materialOperation.Finished();
		}
	}
}
