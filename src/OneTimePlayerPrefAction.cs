/*
 * Runs its inspector actions once per device on Start, then marks a PlayerPrefs key as done. When
 * m_notInFtue is set, it does nothing while the FTUE state is active, so the actions can still run
 * on a later Start.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.Events;

public class OneTimePlayerPrefAction : BaseBehavior
{
    [SerializeField]
    private string         m_playerPrefName;

    [SerializeField]
    private UnityEvent     m_actions = null;

    [SerializeField]
    private bool           m_notInFtue = true;

    void Start()
    {
        if( m_notInFtue && FtueStoreState.IsInFTUE() )
        {
            return;
        }

        if( PlayerPrefs.GetInt( m_playerPrefName, 0 ) != 0 )
        {
            return;
        }

        if ( m_actions != null )
        {
            m_actions.Invoke();
        }

        // The key is set only after the actions run, so a key still at 0 means they have not run.
        // Save writes it right away.
        PlayerPrefs.SetInt( m_playerPrefName, 1 );
        PlayerPrefs.Save();
    }
}
