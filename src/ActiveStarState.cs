using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Allows the given GameObject to reflect whether this UI element is active, whilst in a common state (Unactive || Active).
/// </summary>
public class ActiveStarState : MonoBehaviour
{
    /// <summary>
    /// Only ever switched on here; nothing in this class turns the glow back off.
    /// </summary>
    public GameObject m_activeInnerGlow;

    public UnityEvent m_completedEvent;

    /// <summary>
    /// Sets the GameObject representing this star to active state, where it will appear to glow inwards.
    /// </summary>
    public void StartAsActive()
    {
        m_activeInnerGlow.SetActive(true);
    }

    /// <summary>
    /// Completes the star, invoking the completed event.
    /// </summary>
    public void Complete()
    {
        // The event field may be left unassigned, so it is checked before invoking; an unassigned
        // event means completing the star does nothing.
        if(m_completedEvent != null)
        {
            m_completedEvent.Invoke();
        }
    }
}
