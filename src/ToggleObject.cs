/*
 * Shows or hides a target object. In timer mode a press shows it for a set duration, and a second
 * press before the timer ends cuts it short. Otherwise each press flips its active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleObject : MonoBehaviour
{
    [SerializeField]
    private GameObject m_objectToToggle;
    [SerializeField]
    private float m_displayDuration;
    private float m_displayTimer = 0.0f;
    [SerializeField]
    private bool m_useTimer = true;

    public void StartToggle()
    {
        if (m_useTimer)
        {
            // Pressing while the timer is running sets it to zero, and the next Update then hides
            // the object.
            if (m_displayTimer <= 0.0f)
            {
                m_displayTimer = m_displayDuration;
                if (!m_objectToToggle.activeInHierarchy)
                {
                    m_objectToToggle.SetActive(true);
                }
            }
            else
            {
                m_displayTimer = 0.0f;
            }
        }
        else
        {
            m_objectToToggle.SetActive(!m_objectToToggle.activeSelf);
        }
    }

    void Update()
    {
        // In timer mode, any active object whose timer is at or below zero is hidden, including
        // one that starts active.
        if (m_useTimer)
        {
            if (m_displayTimer > 0.0f)
            {
                m_displayTimer -= Time.deltaTime;
            }
            else if (m_objectToToggle.activeSelf)
            {
                m_objectToToggle.SetActive(!m_objectToToggle.activeSelf);
            }
        }
    }
}
