/*
 * When the costume-switch event fires, waits until no characters are streaming, then gives this
 * object's renderer the mesh and materials of m_skinnedMeshRendererTo. It can also copy the cloth
 * parameters across. The event is subscribed in OnEnable and unsubscribed in OnDisable.
 */
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwapSkinnedMesh : MonoBehaviour
{
    [SerializeField]
    SkinnedMeshRenderer m_skinnedMeshRendererTo;
    [SerializeField]
    bool m_redirectPhysics;

	SkinnedMeshRenderer m_skinnedMeshRendererFrom;

	void Awake()
	{
		m_skinnedMeshRendererFrom = GetComponent<SkinnedMeshRenderer>();
	}
	void OnEnable()
	{
		SceneSwapScript.OnSwitchToShowCostumes += this.OnSwitchToShowCostumes;
	}
	void OnDisable()
	{
		SceneSwapScript.OnSwitchToShowCostumes -= this.OnSwitchToShowCostumes;
	}

	public void OnSwitchToShowCostumes()
	{
		StartCoroutine(SwitchMeshesToShowAfterLoading());
	}

	IEnumerator SwitchMeshesToShowAfterLoading()
	{
		// The first yield guarantees at least one frame passes after the event before the
		// streaming count is checked.
		yield return null;
		while (CharacterCustomisation.ActiveStreamingCharacters != 0)
		{
			yield return null;
		}

		// Shared assets are assigned, so both renderers point at the same mesh and material
		// objects.
		m_skinnedMeshRendererFrom.sharedMesh = m_skinnedMeshRendererTo.sharedMesh;
		m_skinnedMeshRendererFrom.sharedMaterials = m_skinnedMeshRendererTo.sharedMaterials;
        if(m_redirectPhysics)
        {
			ClothManager.LoadParameters(gameObject, m_skinnedMeshRendererTo.gameObject);
			// A separate ClothManager update coroutine is started on this behaviour each time
			// physics is redirected.
			StartCoroutine(ClothManager.UpdateParameters());
        }

    }
}
