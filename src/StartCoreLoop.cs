/*
 * Starts a match-3 core loop. A public entry point records the loop type, and a one-shot guard
 * lets only the first call through. That call fires the common UnityEvent, begins a profile
 * refresh, and switches to the scene for the loop type through the SwitchManagedScene on the same
 * object. The chosen type is written to GameManager after the scene switch is requested.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using BRIBERO;

public class StartCoreLoop : MonoBehaviour
{

    [Inject]
    PlayerProfile m_playerProfile;

    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;
    
    [Inject]
    AnalyticsHelper m_analyticsHelper;

    public GameManager.CoreLoopTypeEnum m_coreLoopType;
    public UnityEvent m_notEnoughEnergy;
    public UnityEvent m_beforeCoreLoopChecks;
    public UnityEvent m_cancelCoreLoop;
    public UnityEvent m_commonGoToCoreLoop;


    /// <summary>
    /// Set on the first BeginStartCoreLoop call and never cleared in this class, so later calls on
    /// the same component do nothing.
    /// </summary>
    private bool m_alreadyActivated = false;

    public void BeginGoToTraining()
    {
        m_coreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
        BeginStartCoreLoop();
    }

    public void BeginGoToDressRehearsal()
    {
        m_coreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
        BeginStartCoreLoop();
    }



    public void BeginStartCoreLoop()
    {
        if (m_alreadyActivated == true)
        {
            return;

        }
        m_alreadyActivated = true;

        switch(m_coreLoopType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
            break;

            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
            break;

            case GameManager.CoreLoopTypeEnum.FullDanceShow:
            break;
        }

        StartCoreLoopCoroutine();
        GameManager.Instance.CoreLoopType = m_coreLoopType;

    }

    private void StartCoreLoopCoroutine()
    {
        m_commonGoToCoreLoop.Invoke();
        m_playerProfile.RefreshProfileBegin();
        SwitchManagedScene sms = GetComponent<SwitchManagedScene>();
        string match3SceneString = "Match3Scene";

        // Training maps to Match3SceneTraining and full-dance training to Match3SceneLive; any
        // other type, such as the show, keeps Match3Scene.
        if (m_coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
            match3SceneString = "Match3SceneTraining";
        else if (m_coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
            match3SceneString = "Match3SceneLive";

        sms.PushNextScene(match3SceneString);
        sms.SwitchToNextScene();
    }
}
