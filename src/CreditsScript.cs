/*
 * Scrolls the credits panel upward from its start position at m_scrollSpeed units per second, then
 * snaps back and repeats endlessly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsScript : MonoBehaviour
{
    private float m_height = 500.0f;
    private float m_maxScroll;

    private Vector3 m_originalPos;
    private Vector3 m_endPos;
    
    private float m_startTime;
    private float m_journeyLength;
    public float m_scrollSpeed;


    void Start()
    {
        m_startTime = Time.time;
        m_height = GetComponent<RectTransform>().rect.height;
        
        m_originalPos = this.transform.position;
        // Travel is half of height plus start y: height 1000 at y 200 gives end y 800, a 600-unit
        // journey.
        m_maxScroll = m_height + m_originalPos.y;
        m_endPos = m_originalPos;
        m_endPos.y = m_endPos.y + m_maxScroll / 2;

        m_journeyLength = Vector3.Distance(m_originalPos, m_endPos);
    }

    void Update()
    {
        // Lerp clamps at 1, so the panel rests on m_endPos for a frame, which triggers this reset
        // and restarts the timer.
        if (this.transform.position == m_endPos)
        {
            this.transform.position = m_originalPos;
            m_startTime = Time.time;
        }

        float distCovered = (Time.time - m_startTime) * m_scrollSpeed;
        float fracJourney = distCovered / m_journeyLength;
        this.transform.position = Vector3.Lerp(m_originalPos, m_endPos, fracJourney);
    }
}
