/*
 * Sets an image to the logo of the dance in the objectives for the current core loop, falling back
 * to Quickstep when that loop has no objective list. The flag stops repeated lookups while the
 * object stays enabled. Disabling clears it so the next enable looks again, and an external
 * Display call that finds a sprite also marks it set.
 */
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;
using Zenject;

public class DanceTypeImageDisplay : MonoBehaviour
{
    [SerializeField]
    private Image m_target = null;

    private bool m_isSet = false;

    [Inject]
    private Match3Objectives m_match3Objectives = null;

    [SerializeField]
    private DanceCardImages m_danceCardImages = null;

    void OnEnable()
    {
        if( !m_isSet )
        {
            var danceType = DanceScript.DanceType.Quickstep;
            if( m_match3Objectives.m_objectiveLists.ContainsKey( GameManager.Instance.CoreLoopType ) )
            {
                danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;
            }
            Display( danceType );

            m_isSet = true;
        }
    }

    void OnDisable()
    {
        m_isSet = false;
    }

    public void Display( DanceScript.DanceType danceType )
    {
        if( m_target != null )
        {
            var sprite = m_danceCardImages.SafeGetLogoImage(danceType);

            // If no sprite is found, both the image and the flag stay as they were.
            if( sprite )
            {
                m_target.sprite = sprite;
                m_isSet = true;
            }
        }
    }
}
