/*
 * Once per calendar day, and only after onboarding and the ProDilemmaFTUE flag, invokes the
 * configured events on Start and keeps the pointers object hidden until OnPanelHidden restores it.
 * The last login time is stamped on every Start.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using BRIBERO;

public class DailyLoginManager : MonoBehaviour
{
    [Inject]
    PlayerProfile m_playerProfile;
    [Inject]
    GameStateVariables m_gameStateVariables;
    public GameObject m_pointers;
    [SerializeField]
    UnityEvent events;
    bool m_hidePointers = false;

    // Use this for initialization
    void Start ()
    {
        m_hidePointers = false;

        if (!FtueStoreState.IsInFTUE() && !m_gameStateVariables.m_newFans && PlayerPrefs.GetInt("ProDilemmaFTUE", 0) != 0)
        {
            System.DateTime currentTimeUTC = GameManager.GetCurrentTime();
            // Both times are cut to the date, so logins at 09:00 and 23:00 on the same day compare
            // equal and fire nothing.
            System.DateTime currentTime = new System.DateTime(currentTimeUTC.Year, currentTimeUTC.Month, currentTimeUTC.Day);
            System.DateTime loginTimeUTC = Utilities.UnixTimeStampToDateTime((System.UInt32)m_playerProfile.LastLogin);
            System.DateTime previousLoginTime = new System.DateTime(loginTimeUTC.Year, loginTimeUTC.Month, loginTimeUTC.Day);

            if (previousLoginTime != currentTime)
            {
                events.Invoke();
                HidePointers();
            }
        }
        // Stamped after the comparison, so the check above still sees the previous login.
        m_playerProfile.SetLastLogin();
    }


    void HidePointers()
    {
        m_hidePointers = true;
    }

    public void OnPanelHidden()
    {
        m_hidePointers = false;
        if (m_pointers) m_pointers.SetActive(true);
    }

	void Update ()
    {
        // Re-hides the pointers on any frame they are active while the flag holds.
        if (m_pointers && m_hidePointers && m_pointers.activeInHierarchy)
            m_pointers.SetActive(false);
	}
}
