using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.Events;

public class FtueScene : BaseBehavior
{
    /// <summary>
    /// A sentinel larger than any real index. It makes the bounds checks in Update fail when no
    /// node matches.
    /// </summary>
    private const int StateInvalid = 1000;

    [Zenject.Inject]private AnalyticsHelper m_analyticsHelper;
    [Zenject.Inject]private PlayerProfile m_playerProfile;
    [Zenject.Inject] private AnalyticsManager m_analyticsManager;

    public FtueStoreState.FTUEState currentSuperState;
    public int currentSubState;

    public struct StateNode
    {
        public FtueStoreState.FTUEState superStateName;
        public SubStates[] m_subState;
    }
    public struct SubStates
    {
        public UnityEvent m_event;
        public string m_subStateName;
    }
    public StateNode[] m_StateNodeList;

    private FtueStoreState ftueStore;
    private int index;
    /// <summary>
    /// Static, so one trigger arms every FtueScene instance, and enabling any instance resets it.
    /// </summary>
    private static bool buttonChecker;

    void OnEnable()
    {
        currentSubState = 0;
        buttonChecker = false;
    }

    // Update is called once per frame
    void Update()
    {
        ftueStore = FtueStoreState.Instance;
        currentSuperState = ftueStore.getSuperState();
        if (m_StateNodeList != null)
        {
            // Sub-state 0 runs by itself with no button press. Every later sub-state waits for
            // TriggerIncrementSubState.
            if (currentSubState == 0)
            {
                index = FindStateNode(currentSuperState);
                if (index < m_StateNodeList.Length)
                {
                    if (m_StateNodeList[index].m_subState[0].m_event != null
                    && m_StateNodeList[index].m_subState[0].m_event.GetPersistentEventCount() > 0)
                    {
                        
                        BeginFtueAnalyticEvent();

                        m_StateNodeList[index].m_subState[0].m_event.Invoke();
                        IncrementSubState();
                    }
                }
            }
            else
            {
                if (buttonChecker && index < m_StateNodeList.Length && currentSubState < m_StateNodeList[index].m_subState.Length &&
                    m_StateNodeList[index].m_subState[currentSubState].m_event != null &&
                    m_StateNodeList[index].m_subState[currentSubState].m_event.GetPersistentEventCount() > 0)
                {
                    
                    BeginFtueAnalyticEvent();

                    m_StateNodeList[index].m_subState[currentSubState].m_event.Invoke();

                    // Always true in this branch, since currentSubState is not zero here.
                    if (currentSubState != 0)
                    {
                        IncrementSubState();
                    }
                    
                    buttonChecker = false;
                }
            }
        }
    }

    public void ResetSubstate()
    {
        currentSubState = 0;
        buttonChecker = false;
    }

    public int FindStateNode(FtueStoreState.FTUEState key)
    {
        for (int i = 0; i < m_StateNodeList.Length; i++)
        {
            if (m_StateNodeList[i].superStateName == key)
            {
                return i;
            }
        }
        
        // A missing super state also parks the sub-state at the sentinel, so no events run until
        // ResetSubstate or IncrementSuperState.
        currentSubState = StateInvalid;
        return StateInvalid;
    }

    public void IncrementSubState()
    {
        currentSubState += 1;
    }

    public void IncrementSuperState()
    {
        buttonChecker = false;
        print("SuperState Increment");
        currentSubState = 0;
        ftueStore.SuperStateIncrement();
        currentSuperState = ftueStore.getSuperState();

    }

    public void TriggerIncrementSubState()
    {
        if (currentSuperState != FtueStoreState.FTUEState.End)
        {
            buttonChecker = true;
        }

    }

    public void SetSubState(int input)
    {
        currentSubState = input;
    }

    /// <summary>
    /// Walks forward one sub-state at a time so each skipped step still logs a funnel event. If the
    /// target is not ahead, only the current event fires. An out-of-range target throws.
    /// </summary>
    public void ForceToSubState(int input)
    {
        int steps = input - currentSubState;
        for(int i = 0; i < steps; i++)
        {
            IncrementSubState();
            BeginFtueAnalyticEvent();
        }

        m_StateNodeList[index].m_subState[currentSubState].m_event.Invoke();
    }

    /*
     * This function handles the logic on when to send the ftue funnel atalytic event.
    */
    public void BeginFtueAnalyticEvent()
    {
        ftueStore = FtueStoreState.Instance;

        //Get players last known ftue state.
        var lastFtueState = PlayerPrefs.GetString("SentFtueAnalyticSuper", "Unknown");
        // The "Unknown" default fails this check, so the first run always logs a funnel event.
        if (System.Enum.IsDefined(typeof(FtueStoreState.FTUEState), lastFtueState))
        {
            FtueStoreState.FTUEState previousSuperState = (FtueStoreState.FTUEState)System.Enum.Parse(typeof(FtueStoreState.FTUEState), lastFtueState, true);
            int previousSubState = PlayerPrefs.GetInt("SentFtueAnalyticSub", 0);
            //Ignore if we are still on the end state.
            if (currentSuperState == FtueStoreState.FTUEState.End 
                && previousSuperState == FtueStoreState.FTUEState.End 
                && currentSubState == previousSubState)
            {
                return;
            }

            //Event that is for when a player was restarted back into an earlier ftue state, due to the purchase of the 
            //store starter. Or restarting important steps in a dance objective.
            if (currentSuperState < previousSuperState)
            {
                SendRepeatEvent(previousSuperState, previousSubState);
                return;
            }

            if (currentSuperState == previousSuperState && currentSubState < previousSubState)
            {
                SendRepeatEvent(previousSuperState, previousSubState);
                return;
            }
        }

        //Record where we are in relation to ftues.
        PlayerPrefs.SetString("SentFtueAnalyticSuper", currentSuperState.ToString());
        PlayerPrefs.SetInt("SentFtueAnalyticSub", currentSubState);
        PlayerPrefs.Save();

        //Send off that we have a new ftue event to analytics.
        Dictionary<string, object> ftueEventArgs = new Dictionary<string, object>
        {
            {"ftue_super", currentSuperState.ToString()},
            {"ftue_sub", currentSubState.ToString()},
            {"ftue_name", m_StateNodeList[index].m_subState[currentSubState].m_subStateName},
        };

        AnalyticsManager.Instance.SendAnalytics("ftueFunnel", ftueEventArgs);
    }

    /*
     * This resend event should only be sent when a player repeats a defined part of the onboarding process.
     * Which would be after reinstalling or is attempting to complete a dance objective for the second time.
    */
    private void SendRepeatEvent(FtueStoreState.FTUEState oldSuperState, int oldSubState)
    {
        Dictionary<string, object> ftueEventArgs = new Dictionary<string, object>  
        {
            {"ftue_super", currentSuperState.ToString()},
            {"ftue_sub", currentSubState.ToString()},
            {"ftue_name", m_StateNodeList[index].m_subState[currentSubState].m_subStateName},
            {"ftue_oldsuper", oldSuperState.ToString()},
            {"ftue_oldsub", oldSubState.ToString()},
        };
        
        AnalyticsManager.Instance.SendAnalytics("ftueRepeatEvent", ftueEventArgs);
    }

    public void Filler()
    {
    }

    void OnApplicationQuit()
    {
        //If we just exited in a way that triggers the OnApplicationQuit delegate.
        //Then we want to jump to the next step.
        if (ftueStore != null && ftueStore.getSuperState() == FtueStoreState.FTUEState.ProDilemma && PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 1)
        {
            IncrementSuperState();
        }
    }
}
