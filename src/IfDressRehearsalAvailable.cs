/*
 * Invokes one of two inspector event lists depending on whether the game manager reports a dress
 * rehearsal as available.
 */
using UnityEngine;
using UnityEngine.Events;
using BRIBERO;

public class IfDressRehearsalAvailable : MonoBehaviour
{
    public UnityEvent m_notAvailableActions;
    public UnityEvent m_availableActions;

    public void BranchIfDressRehearsalAvailable()
    {
        if( GameManager.Instance.DressRehearsalAvailable )
        {
            m_availableActions.Invoke();
        }
        else
        {
            m_notAvailableActions.Invoke();
        }
    }
}
