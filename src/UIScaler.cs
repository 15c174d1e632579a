using UnityEngine;
using UnityEngine.UI;

//Some UI elements can't be drawn by Unity with a width of 0, and we don't want a chance of seeing them,
//so shrink them down by changing their preferred width. This is very useful for things like AA in wide screens
//where we may not want the actual ad to show up, but want it in the heirarchy so it can push our content around
[AddComponentMenu("Layout/UIScaler", 2)]
public class UIScaler : MonoBehaviour
{
    [SerializeField]
    private LayoutElement m_layoutElement;
    [SerializeField]
    private RectTransform m_rectTransform;

    private bool m_initialised = false;
    private bool m_rescaled = false;

    private float m_origPreferedHeight = 0.0f;
    private float m_origPreferedWidth = 0.0f;

    /// <summary>
    /// Runs once at start and once after each Rescale. Copies the shorter side of sizeDelta into
    /// the other preferred dimension: 10 by 50 sets the preferred height to 10.
    /// </summary>
    void LateUpdate()
    {
        if (!m_rescaled)
        {
            m_rescaled = true;
            if (m_layoutElement != null)
            {
                // The sizes are captured before the first shrink, so Rescale restores them.
                if (!m_initialised)
                {
                    m_initialised = true;
                    Init();
                }

                // Needs m_rectTransform assigned; Init only fills it when the layout element was
                // also missing.
                if(m_rectTransform.sizeDelta.x < m_rectTransform.sizeDelta.y)
                {
                    m_layoutElement.preferredHeight = m_rectTransform.sizeDelta.x;
                }
                else
                {
                    m_layoutElement.preferredWidth = m_rectTransform.sizeDelta.y;
                }
            }
        }
    }

    /// <summary>
    /// Captures the preferred sizes once, on the first Rescale, so later calls restore these values
    /// and not shrunken ones.
    /// </summary>
    private void Init()
    {
        if (m_layoutElement == null)
        {
            m_layoutElement = GetComponent<LayoutElement>();
            m_rectTransform = GetComponent<RectTransform>();
        }
        m_origPreferedHeight = m_layoutElement.preferredHeight;
        m_origPreferedWidth = m_layoutElement.preferredWidth;
    }

    /// <summary>
    /// Restores the original preferred sizes and schedules the shrink for the next LateUpdate.
    /// </summary>
    public void Rescale()
    {
        if (!m_initialised)
        {
            m_initialised = true;
            Init();
        }

        m_rescaled = false;

        m_layoutElement.preferredHeight = m_origPreferedHeight;
        m_layoutElement.preferredWidth = m_origPreferedWidth;
    }
}
