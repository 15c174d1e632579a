/*
 * Sets up match-3 objectives through the injected Match3Objectives. On Start, when m_autoEnsure is
 * on, it ensures objectives for the single-move training, full-dance training and full-dance show
 * loop types. Public methods choose FTUE objective sets.
 */
using UnityEngine;
using BRIBERO;
using Zenject;


public class ObjectiveFunctions : MonoBehaviour
{
    [Inject]
    Match3Objectives m_match3Objectives;

    public bool m_autoEnsure = true;

    private void Start()
    {
        if (m_autoEnsure)
        {
            EnsureTrainingObjective();
            EnsureRehearsalObjective();
            EnsureDanceShowDance();
        }
    }

    /// <summary>
    /// Sets that loop type's entry in the objectives collection to null rather than removing it.
    /// </summary>
    private void ClearObjective(GameManager.CoreLoopTypeEnum coreLoopType)
    {
        m_match3Objectives.m_objectiveLists[coreLoopType] = null;
    }

    private void EnsureTrainingObjective()
    {
        m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
    }

    private void EnsureRehearsalObjective()
    {
        m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceTraining);
    }

	private void EnsureDanceShowDance()
	{
		m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceShow);
	}

    public void SetFtueRehearsal1Objectives()
    {
        m_match3Objectives.ChooseFtueObjectives(GameManager.CoreLoopTypeEnum.FullDanceTraining, false);
    }

    public void SetFtueTraining1Objectives()
    {
        m_match3Objectives.ChooseFtueObjectives(GameManager.CoreLoopTypeEnum.SingleMoveTraining, false);
    }

    /// <summary>
    /// Same loop type as the first rehearsal setter; only the boolean passed to
    /// ChooseFtueObjectives differs.
    /// </summary>
    public void SetFtueRehearsal2Objectives()
    {
        m_match3Objectives.ChooseFtueObjectives(GameManager.CoreLoopTypeEnum.FullDanceTraining, true);
    }
}
