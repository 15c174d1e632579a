/*
 * Builds the daily challenge list by cloning a template cell supplied through Prepare, and
 * rebuilds it whenever the active challenge set changes id or flips between all-taken and not. The
 * CompleteAllDailyChallenges entry goes in its own top cell; in the scrolly layout the rest
 * follow, ordered completed-but-unclaimed, in progress, then claimed. Each clone is tracked in
 * m_clones so Populate can destroy the previous set before rebuilding. Cells can only be built
 * after Prepare has set m_referenceCell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class DailyChallengePopupScript : MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;

	[Inject]
	private GameStateVariables m_gameStateVariables;

	[SerializeField]
	private GameObject m_allCompleted;

	[SerializeField]
	private GameObject m_allCompletedTimer;

	[SerializeField]
	private GameObject m_allChallengesCellParent;

	[SerializeField]
	private GameObject m_cellsParent;

	[SerializeField]
	private Color m_topCellBackgroundColour;

	private CurrencyGemTargetPanel m_gemTargetPanel;

	private Camera m_gemParticleCamera;

	private GameObject m_referenceCell;

	/// <summary>
	/// Layout chosen on the last build; Update compares it with AreAllTaken to detect a switch.
	/// </summary>
	private bool m_allTaken;

	private List<GameObject> m_clones = new List<GameObject>();

	/// <summary>
	/// Id of the challenge set last built; -1 means none yet, so any id other than -1 makes Update
	/// rebuild.
	/// </summary>
	private int m_challengesId = -1;

	private void Start()
	{
	}

	private void OnEnable()
	{
		Populate();
	}

	/// <summary>
	/// Hiding the popup closes the gem target panel immediately.
	/// </summary>
	private void OnDisable()
	{
		if (m_gemTargetPanel != null)
		{
			m_gemTargetPanel.CloseNow();
		}
	}

	public void Prepare(CurrencyGemTargetPanel gemTargetPanel, Camera gemParticleCamera, GameObject referenceCell)
	{
		m_gemTargetPanel = gemTargetPanel;
		m_gemParticleCamera = gemParticleCamera;
		m_referenceCell = referenceCell;
		// Cells already built get the new gem target and camera; cells built later receive them in
		// PopulateCell.
		foreach (GameObject clone in m_clones)
		{
			PrepareGemEffect(clone);
		}
	}

	private void PrepareGemEffect(GameObject cell)
	{
		if (cell == null)
		{
			return;
		}
		DailyChallengeCellScript dailyChallengeCellScript = cell.GetComponent<DailyChallengeCellScript>();
		if (dailyChallengeCellScript != null)
		{
			dailyChallengeCellScript.PrepareGemEffect(m_gemTargetPanel, m_gemParticleCamera);
		}
	}

	public void Populate()
	{
		ActiveChallenges activeChallenges = DailyChallengeManager.GetActiveChallenges();
		if (activeChallenges != null)
		{
			// Recording the id here stops Update from rebuilding again on the next frame.
			m_challengesId = activeChallenges.GetId();
			foreach (GameObject clone in m_clones)
			{
				UnityEngine.Object.Destroy(clone);
			}
			m_clones.Clear();
			// OnEnable reuses the last known layout; if it is stale, the next Update sees
			// AreAllTaken differ and rebuilds.
			if (m_allTaken)
			{
				SetupAsAllTaken();
			}
			else
			{
				SetupAsScrolly(activeChallenges);
			}
		}
	}

	private void Update()
	{
		ActiveChallenges activeChallenges = DailyChallengeManager.GetActiveChallenges();
		if (activeChallenges != null)
		{
			bool allTaken = activeChallenges.AreAllTaken();
			bool changed = false;
			if (m_allTaken != allTaken)
			{
				m_allTaken = allTaken;
				changed = true;
			}
			// A different set id forces a rebuild even when the all-taken state is unchanged.
			if (m_challengesId != activeChallenges.GetId())
			{
				changed = true;
			}
			if (changed)
			{
				Populate();
			}
		}
		if (m_allCompletedTimer != null)
		{
			// The remaining-time display shows only in the all-taken layout and only when the
			// manager allows it.
			m_allCompletedTimer.SetActive(m_allTaken && DailyChallengeManager.ShouldDisplayRemainingTime());
		}
	}
    
	private void SetupAsAllTaken()
	{
		ActiveChallenges activeChallenges = DailyChallengeManager.GetActiveChallenges();
		// In the all-taken layout only the top cell is built; the individual challenges are left
		// out.
		SetupAllChallengesChallenge(activeChallenges);
		m_allCompleted.SetActive(value: true);
		m_allTaken = true;
	}

	private void SetupAsScrolly(ActiveChallenges activeChallenges)
	{
		SetupAllChallengesChallenge(activeChallenges);
		m_allCompleted.SetActive(value: false);
		List<ActiveChallenge> completed = new List<ActiveChallenge>();
		List<ActiveChallenge> inProgress = new List<ActiveChallenge>();
		List<ActiveChallenge> taken = new List<ActiveChallenge>();
		List<ActiveChallenge> activeChallengeList = activeChallenges.GetActiveChallengeList();
		foreach (ActiveChallenge item in activeChallengeList)
		{
			// The overall challenge is shown in the top cell by SetupAllChallengesChallenge, so it
			// is skipped here.
			if (item.GetChallenge() == DailyChallengeEntries.Challenge.CompleteAllDailyChallenges)
			{
				continue;
			}
			if (item.HasCompleted())
			{
				if (item.GetRewardTaken())
				{
					taken.Add(item);
				}
				else
				{
					completed.Add(item);
				}
			}
			else
			{
				inProgress.Add(item);
			}
		}
		// Call order sets sibling order: with A claimed, B ready and C in progress, the list reads
		// B, C, A.
		AddChallenges(completed);
		AddChallenges(inProgress);
		AddChallenges(taken);
		m_allTaken = false;
	}

	private void AddChallenges(List<ActiveChallenge> activeChallenges)
	{
		foreach (ActiveChallenge activeChallenge in activeChallenges)
		{
			PopulateCell(m_cellsParent, activeChallenge, topCell: false);
		}
	}

	private void SetupAllChallengesChallenge(ActiveChallenges activeChallenges)
	{
		List<ActiveChallenge> activeChallengeList = activeChallenges.GetActiveChallengeList();
		foreach (ActiveChallenge item in activeChallengeList)
		{
			if (item.GetChallenge() == DailyChallengeEntries.Challenge.CompleteAllDailyChallenges)
			{
				PopulateCell(m_allChallengesCellParent, item, topCell: true);
				// Only the first matching entry gets a top cell.
				break;
			}
		}
	}

	private void PopulateCell(GameObject parent, ActiveChallenge activeChallenge, bool topCell)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(m_referenceCell);
		// With worldPositionStays false the clone takes its local layout under the parent instead
		// of keeping the template's world position.
		gameObject.transform.SetParent(parent.transform, worldPositionStays: false);
		m_clones.Add(gameObject);
		// The template is kept inactive, so each clone has to be activated explicitly.
		gameObject.SetActive(value: true);
		DailyChallengeCellScript component = gameObject.GetComponent<DailyChallengeCellScript>();
		component.Prepare(activeChallenge, m_playerProfile, m_gameStateVariables, topCell);
		component.PrepareGemEffect(m_gemTargetPanel, m_gemParticleCamera);
		if (topCell)
		{
			component.SetCellBackgroundColour(m_topCellBackgroundColour);
		}
		// Populate runs last, after the challenge, gem effect and background colour are in place.
		component.Populate();
	}
}
