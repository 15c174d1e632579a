/*
 * Floats an emoticon upward with a speed that loses 1% every frame and spawns m_emoticonPop where
 * it is destroyed. For example, a speed of 2 falls to about 2 × 0.99^100 ≈ 0.73 after 100 frames,
 * so the decay depends on frame rate.
 */
using UnityEngine;

public class emoticonRiseMotion : MonoBehaviour {

    private Vector3 m_emoticonPosition;
    public float m_emoticonSpeed;
    public GameObject m_emoticonPop;
    float m_emoticonSpeedMod;

    private bool m_appQuiting;

    void Start()
    {
        m_emoticonPosition = this.transform.position;
        m_emoticonSpeedMod = m_emoticonSpeed;
    }
	void Update () 
    {
        m_emoticonPosition.y += m_emoticonSpeedMod * BRIBERO.Singleton<BRIBERO.Time>.Instance.DeltaTime;
        gameObject.transform.position = m_emoticonPosition;
        m_emoticonSpeedMod = m_emoticonSpeedMod * 0.99f;
	}

    void OnDestroy()
    {
        if (m_appQuiting == false)
        {
            Instantiate(m_emoticonPop, transform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Set during shutdown so OnDestroy does not create new objects while the application is
    /// quitting.
    /// </summary>
    void OnApplicationQuit()
    {
        m_appQuiting = true;
    }

}
