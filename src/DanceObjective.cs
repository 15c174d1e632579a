using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Builds one star objective row per objective of the chosen core loop by cloning a hidden
/// template.
/// </summary>
public class DanceObjective : MonoBehaviour
{
	[Inject]
	private Match3Objectives m_match3Objectives;
	[Inject]
	private PlayerInventory m_playerInventory;

	// Whether we should populate on enable or deal with it manually.
	public bool m_populateOnEnable;

	/// <summary>
	/// The core loop type to render. The non-current values are generally only for rendering when inactive in things like the main menu.
	/// </summary>
	public enum WhatToRenderEnum
	{
		Training,
		Rehearsal,
		CurrentLevel,
		CurrentLevelIfNotDanceShow
	};
	public WhatToRenderEnum m_whatToRender;

	public bool m_showProgress;

	/// <summary>
	/// the gameobject to hide when the current level is a dance show.
	/// </summary>
	public GameObject m_rootObjectForRendering;

	public DanceStarObjective m_referenceStarObjective;
	[HideInInspector]
	public DanceStarObjective[] m_danceStarObjectives;

	void OnEnable()
	{
		if (m_populateOnEnable)
		{
			InitialPopulation();
		}
	}

	public void InitialPopulation()
	{
		// Old clones are destroyed first so repeated population never stacks rows.
		FreePopulation();

		GameManager.CoreLoopTypeEnum coreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
		switch (m_whatToRender)
		{
			case WhatToRenderEnum.Training:
				coreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
				break;
			case WhatToRenderEnum.Rehearsal:
				coreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
				break;
			case WhatToRenderEnum.CurrentLevel:
				coreLoopType = BRIBERO.Singleton<GameManager>.Instance.CoreLoopType;
				break;
			case WhatToRenderEnum.CurrentLevelIfNotDanceShow:
				coreLoopType = BRIBERO.Singleton<GameManager>.Instance.CoreLoopType;
				// For a dance show the root is hidden and nothing is built; with no root assigned,
				// a dance show is populated like any level.
				if (m_rootObjectForRendering != null)
				{
					bool disable = coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow;
					m_rootObjectForRendering.SetActive(!disable);
					if (disable)
					{ return; }
				}
				break;
		}

		m_match3Objectives.EnsureObjective(coreLoopType);

		// The template stays inactive; only clones are shown, parented beside it.
		m_referenceStarObjective.gameObject.SetActive(false);
		Match3Objectives.ObjectiveList currentDance = m_match3Objectives.m_objectiveLists[coreLoopType];

		m_danceStarObjectives = new DanceStarObjective[currentDance.m_starObjectives.Count];
		for (int i = 0; i < currentDance.m_starObjectives.Count; ++i)
		{
			Match3Objectives.StarObjective starObjective = currentDance.m_starObjectives[i];
			DanceStarObjective danceStarObjective = Instantiate(m_referenceStarObjective);
			// worldPositionStays false keeps the clone's layout values as set on the template.
			danceStarObjective.transform.SetParent(m_referenceStarObjective.transform.parent, false);
			danceStarObjective.gameObject.SetActive(true);

			danceStarObjective.InitialPopulate(starObjective, i, m_playerInventory, m_showProgress);

			m_danceStarObjectives[i] = danceStarObjective;
		}
	}

	public void FreePopulation()
	{
		if (m_danceStarObjectives != null)
		{
			// Entries may already be destroyed with the scene, hence the null check.
			foreach (var danceStarObjective in m_danceStarObjectives)
			{
				if (danceStarObjective != null)
				{
					Destroy(danceStarObjective.gameObject);
				}
			}
			m_danceStarObjectives = null;
		}
	}

	//Utility function which allows us to force the scene to be rendered in ftue mode from editor land
	public void ForceFTUEObjectives()
	{
		// Forces rehearsal rendering, but FTUE objectives are chosen for the game's current core
		// loop.
		m_whatToRender = WhatToRenderEnum.Rehearsal;
		m_match3Objectives.ChooseFtueObjectives(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType, true);
		InitialPopulation();
	}
}
