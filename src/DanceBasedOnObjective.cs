/*
 * Chooses which dance animation scene to load by reading the dance type stored in the injected
 * Match3Objectives list for a core loop type, then writing that dance's scene name into the
 * ScenePackageManager variable. The public dance methods pick the loop type, either the game's
 * current one or a fixed one, and all end in the same lookup. Two other methods set the global
 * loop type to the live show or reroll its objectives.
 */
using UnityEngine;
using FullInspector;
using Zenject;

public class DanceBasedOnObjective : MonoBehaviour
{
    [Inject]
    private Match3Objectives m_match3Objectives;

    public void SetCoreLoopTypeToShow()
    {
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
    }

    public void RerollLiveShow()
    {
        m_match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.FullDanceShow);
    }

    public void SetDanceBasedOnCurrentObjective()
    {
        SetDanceBasedOnCoreLoopType(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType);
    }

    public void SetDanceBasedOnTrainingObjective()
    {
        SetDanceBasedOnCoreLoopType(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
    }

    public void SetDanceBasedOnRehearsalObjective()
    {
        SetDanceBasedOnCoreLoopType(GameManager.CoreLoopTypeEnum.FullDanceTraining);
    }

    public void SetDanceBasedOnShowObjective()
    {
        SetDanceBasedOnCoreLoopType(GameManager.CoreLoopTypeEnum.FullDanceShow);
    }

    private void SetDanceBasedOnCoreLoopType(GameManager.CoreLoopTypeEnum coreLoopType)
    {
        // Looks up the objective list for this loop type; its dance type is used unless
        // Match3Objectives has a forced dance set, in which case the forced dance replaces it.
        Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[coreLoopType];
        DanceScript.DanceType danceType = objectiveList.m_danceType;
        SetDance(danceType);
    }
    
    private void SetDance(DanceScript.DanceType danceType)
    {
        if (m_match3Objectives.m_forceDance)
        {
            if (m_match3Objectives.m_forcedDance != danceType)
            {
                danceType = m_match3Objectives.m_forcedDance;
            }
        }

        string danceName = DanceScript.DanceToAnimSceneName(danceType);

        BRIBERO.Singleton<ScenePackageManager>.Instance.SetVariableScene("<DANCE_ANIMS_SCENE>", danceName);
    }
}
