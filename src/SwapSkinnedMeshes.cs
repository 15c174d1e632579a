/*
 * Performs the same deferred mesh and material swap as the single-renderer version, but for a
 * serialized list of renderer pairs. It subscribes to the costume-switch event in OnEnable and
 * unsubscribes in OnDisable.
 */
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwapSkinnedMeshes : BaseBehavior
{
    /// <summary>
    /// A ToSwap entry is one pair: the From renderer takes the To renderer's mesh and materials,
    /// and may also take its cloth parameters.
    /// </summary>
    [System.Serializable]
	private class ToSwap
	{
        [SerializeField]
        public SkinnedMeshRenderer m_skinnedMeshRendererFrom;
        [SerializeField]
        public SkinnedMeshRenderer m_skinnedMeshRendererTo;
        [SerializeField]
        public bool m_redirectPhysics;
	}

    [SerializeField]
    List<ToSwap> m_thingsToSwap;

	private void OnEnable()
	{
		SceneSwapScript.OnSwitchToShowCostumes += this.OnSwitchToShowCostumes;
	}
	private void OnDisable()
	{
		SceneSwapScript.OnSwitchToShowCostumes -= this.OnSwitchToShowCostumes;
	}

	public void OnSwitchToShowCostumes()
	{
		StartCoroutine(SwitchMeshesToShowAfterLoading());
	}

	IEnumerator SwitchMeshesToShowAfterLoading()
	{
		// Waits one frame, then keeps waiting while any character is still streaming, before
		// touching any pair.
		yield return null;
		while (CharacterCustomisation.ActiveStreamingCharacters != 0)
		{
			yield return null;
		}

        // Pairs are processed in list order in a single frame. Each pair with m_redirectPhysics
        // starts its own ClothManager update coroutine.
        foreach(var toSwap in m_thingsToSwap)
        {
		    toSwap.m_skinnedMeshRendererFrom.sharedMesh = toSwap.m_skinnedMeshRendererTo.sharedMesh;
		    toSwap.m_skinnedMeshRendererFrom.sharedMaterials = toSwap.m_skinnedMeshRendererTo.sharedMaterials;
		    if (toSwap.m_redirectPhysics)
		    {
			    ClothManager.LoadParameters(toSwap.m_skinnedMeshRendererFrom.gameObject, toSwap.m_skinnedMeshRendererTo.gameObject);
			    StartCoroutine(ClothManager.UpdateParameters());
		    }
        }


    }
}
