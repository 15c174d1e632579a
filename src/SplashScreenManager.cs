/*
 * Holds the splash screen until every listed reason to wait has been registered, then picks the
 * first scene from the FTUE super state. Start registers None, which removes nothing but runs the
 * check, so an empty list moves on at once.
 */
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using Facebook.Unity;

public class SplashScreenManager : MonoBehaviour
{
    [Inject] private GameStateVariables m_gameStateVariables;

    [SerializeField]
    private List<ReasonToWait> m_reasonsToWait;

    public enum ReasonToWait
    {
        None,
        GDPR,
        AndroidPermissions
    }

    void Start()
    {
        FtueStoreState.Instance.FixupCurrentFtueStateIfZero();
        RegisterReason(ReasonToWait.None);
    }

    /// <summary>
    /// Integer overload for inspector event bindings, cast to ReasonToWait.
    /// </summary>
    [EnumAction(typeof(ReasonToWait))]
    public void RegisterReason(int reason)
    {
        RegisterReason((ReasonToWait)reason);
    }

    public void RegisterReason(ReasonToWait reason)
    {
        if (reason != ReasonToWait.None)
        {
            // List.Remove drops only the first match, so a reason listed twice needs two
            // registrations.
            m_reasonsToWait.Remove(reason);
        }

        if (m_reasonsToWait.Count == 0)
        {
            PickNextScene();
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Boot goes to the training match, LeaderboardIntro to the leaderboards, and every other state
    /// to the map. A SwitchManagedScene is needed on this object.
    /// </summary>
    public void PickNextScene()
    {
        if (FtueStoreState.Instance.getSuperState() == FtueStoreState.FTUEState.Boot)
        {
            FtueStoreState.Instance.SuperStateIncrement();
            GameManager.CoreLoopTypeEnum type = GameManager.CoreLoopTypeEnum.FullDanceTraining;
            BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = type;
            // Only this branch disallows resolution changes.
            CameraCompositor.Instance.AllowResolutionChange = false;
            GetComponent<SwitchManagedScene>().SwitchTo("Match3SceneLive");
        }
        else if (FtueStoreState.Instance.getSuperState() == FtueStoreState.FTUEState.LeaderboardIntro)
        {
            m_gameStateVariables.m_newFans = true;
            CameraCompositor.Instance.AllowResolutionChange = true;
            GetComponent<SwitchManagedScene>().SwitchTo("LeaderboardsScene");
        }
        else
        {
            if (FtueStoreState.Instance.getSuperState() == FtueStoreState.FTUEState.LiveShowOutro)
            {
                m_gameStateVariables.m_newFans = true;
            }
            // Only the map path delays loading-screen removal, by two frames.
            BRIBERO.Singleton<GameManager>.Instance.m_loadingScreenManager.SetRemovalDelayFrames(2);
            CameraCompositor.Instance.AllowResolutionChange = true;
            GetComponent<SwitchManagedScene>().SwitchTo("MapScene");
        }
    }
}
