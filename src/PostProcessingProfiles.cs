/*
 * Picks one of three inspector-assigned post-processing profiles by graphics quality level,
 * exposed through a static instance that the first component to start claims; any later copy
 * destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class PostProcessingProfiles : MonoBehaviour
{
    [SerializeField]
    private PostProcessingProfile m_low;
    [SerializeField]
    private PostProcessingProfile m_medium;
    [SerializeField]
    private PostProcessingProfile m_high;

    static private PostProcessingProfiles m_instance = null;
    static public PostProcessingProfiles Instance { get { return m_instance;  } }

    void Start()
    {
        if (m_instance == null)
            m_instance = this;
        else
            Destroy(gameObject);
    }

    public PostProcessingProfile GetPPProfile(int quality = -1)
    {
        if (quality == -1)
            quality = QualitySettings.GetQualityLevel();

        // Levels 4 and up give high, 2–3 medium, and 0–1 low; the default -1 uses the current
        // level, so level 2 returns medium.
        if (quality > 3)
            return m_high;
        else if (quality > 1)
            return m_medium;
        else
            return m_low;
    }

    public PostProcessingProfile GetHigh()
    {
        return m_high;
    }
}
