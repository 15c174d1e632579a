/*
 * Records the enabled flag of every Camera, Canvas, Light and Renderer under a scene root,
 * including those on inactive objects, disables them all on construction, and sets each back to
 * its recorded flag in RestoreAllAndClear.
 */
using UnityEngine;
using System.Collections.Generic;
using BRIBERO;

public class HideSceneWhileStreaming 
{
	private GameObject m_sceneRoot;
	/// <summary>
	/// Renderer is not a Behaviour, so renderers are kept in their own list.
	/// </summary>
	private List<Pair<Behaviour, bool>> m_sceneComponents = new List<Pair<Behaviour, bool>>();
	private List<Pair<Renderer, bool>> m_sceneRenderers = new List<Pair<Renderer, bool>>();

	public HideSceneWhileStreaming(GameObject sceneRoot)
	{
		m_sceneRoot = sceneRoot;
		GatherAllReferencesAndDisable();
	}

	private void GatherAllReferencesAndDisable()
	{
		m_sceneComponents.Clear();

		m_sceneRenderers.Clear();

		GatherAllReferencesOfTypeAndDisable<Camera>();
		GatherAllReferencesOfTypeAndDisable<Canvas>();
		GatherAllReferencesOfTypeAndDisable<Light>();

		foreach (Renderer singleRenderer in m_sceneRoot.GetComponentsInChildren<Renderer>(true))
		{
			m_sceneRenderers.Add(new Pair<Renderer, bool>(singleRenderer, singleRenderer.enabled));
			singleRenderer.enabled = false;
		}
	}

	private void GatherAllReferencesOfTypeAndDisable<T>() where T : Behaviour
	{
		foreach (T singleComponent in m_sceneRoot.GetComponentsInChildren<T>(true))
		{
			Behaviour behaviour = singleComponent as Behaviour;
			m_sceneComponents.Add(new Pair<Behaviour, bool>(behaviour, behaviour.enabled));
			behaviour.enabled = false;
		}
	}

	public void RestoreAllAndClear()
	{
		for (int i = 0; i < m_sceneComponents.Count; ++i)
		{
			Pair<Behaviour, bool> record = m_sceneComponents[i];
			// Objects destroyed since they were recorded compare equal to null in Unity and are
			// skipped; clearing the lists afterwards makes a second restore do nothing.
			if (record.First != null)
			{
				record.First.enabled = record.Second;
			}
		}
		m_sceneComponents.Clear();

		for (int i = 0; i < m_sceneRenderers.Count; ++i)
		{
			Pair<Renderer, bool> record = m_sceneRenderers[i];

			if (record.First != null)
			{
				record.First.enabled = record.Second;
			}
		}
		m_sceneRenderers.Clear();
	}
}
