using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays a one-time tutorial the first time a screen is shown, and otherwise runs the normal screen
/// events.
/// </summary>
public class NTUEScript : MonoBehaviour {


    /// <summary>
    /// Collects the outcome of each condition listener. One failure is enough to block the
    /// tutorial.
    /// </summary>
    public class NTUEConditionsResult
    {
        private int m_successes;
        private int m_failures;

        public void SetResult(bool conditionMet)
        {
            if (conditionMet)
            {
                m_successes++;
            }
            else
            {
                m_failures++;
            }
        }

        public int SuccessCount
        {
            get { return m_successes; }
        }

        public int FailureCount
        {
            get { return m_failures; }
        }

    }

    [System.Serializable]
    public class NTUEConditions : UnityEvent<NTUEConditionsResult> { }

    // Populated in actual level scripts
    [SerializeField]
    private string m_ntueName;

    // Written in editor to tell this script what to do when a ntue has triggered
    [SerializeField]
    UnityEvent m_ntueEvents;

    // Written in editor to tell this script what to do when a ntue has not been triggered
    [SerializeField]
    UnityEvent m_nonNtueEvents;

    // Written in editor to determine whether a specific ntue encounter is allowed or not
    [SerializeField]
    private NTUEConditions m_conditions;

    // Checks whether the ntue should play and triggers the matching events
    public void CheckNTUE () {
        NTUEConditionsResult conditionResult = new NTUEConditionsResult();

        if(m_conditions != null)
        {
            m_conditions.Invoke(conditionResult);
        }

        // The tutorial name is the PlayerPrefs key, so it must be unique for each tutorial. When
        // it is not marked as played, the default is 0.
        int ntuePlayed = PlayerPrefs.GetInt(m_ntueName, 0);

        // The tutorial also plays when no conditions are attached, because there are then zero
        // failures.
        if (ntuePlayed == 0 && conditionResult.FailureCount <= 0)
        {
            // trigger ntue card and dialog events
            if(m_ntueEvents != null)
            {
                m_ntueEvents.Invoke();
            }
        }
        else
        {
            //also trigger regular game events for any subsequent views of this screen
            NTUECompleted();
        }
    }

    /// <summary>
    /// Notify the level that the content has been handled and trigger any 
    /// scene-specific results
    /// </summary>
    public void NTUECompleted()
    {
        // trigger regular submit dialog events
        if (m_nonNtueEvents != null)
        {
            m_nonNtueEvents.Invoke();
        }
    }

    /// <summary>
    /// Is called when the user triggers the event content
    /// </summary>
    public void NTUETriggered()
    {
        // Marks the tutorial as played before the normal events run, so it is not shown again.
        PlayerPrefs.SetInt(m_ntueName, 1);
        NTUECompleted();
    }

    /// <summary>
    /// Will return true if the league system is loaded and active.
    /// Used in the editor so that the NTUE doesn't play when it isn't loaded.
    /// </summary>
    /// <param name="result"></param>
    public void IsLeagueSystemActive(NTUEConditionsResult result)
    {
        // All three must hold. A league version of zero or less counts as inactive.
        result.SetResult(LeaderboardsLeagueManager.Instance != null && LeaderboardsLeagueManager.Instance.Config != null && LeaderboardsLeagueManager.Instance.Config.leagueVersion > 0);
    }
}
