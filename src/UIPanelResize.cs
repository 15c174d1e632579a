/*
 * Insets this RectTransform from its parent by m_lineWidth on every side, using m_barHeight
 * instead on the top and/or bottom edge where a bar is flagged. With m_barHeight 100 and
 * m_lineWidth 4 and only a top bar, offsetMax becomes (-4,-100) and offsetMin (4,4). The layout is
 * applied once in Start, which also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPanelResize : MonoBehaviour
{
	private Vector2 m_noBar;
	private Vector2 m_topBar;
	private Vector2 m_bottomBar;
	private Vector2 m_bothBar;
	
	public float m_barHeight;
	public float m_lineWidth;
	public bool	 m_hasTopBar;
	public bool	 m_hasBotBar;

    private void Start()
    {
        RectTransform _rect = GetComponent<RectTransform>();

        // The four conditions cover each combination of the two flags once, so exactly one branch
        // runs.
        if(m_hasTopBar && !m_hasBotBar)
        {
            _rect.offsetMax = new Vector2(-m_lineWidth, -m_barHeight);
            _rect.offsetMin = new Vector2( m_lineWidth,  m_lineWidth);
        }

        if(m_hasBotBar && !m_hasTopBar)
        {
            _rect.offsetMax = new Vector2(-m_lineWidth, -m_lineWidth);
            _rect.offsetMin = new Vector2( m_lineWidth,  m_barHeight);
        }

        if(m_hasBotBar && m_hasTopBar)
        {
            _rect.offsetMax = new Vector2(-m_lineWidth, -m_barHeight);
            _rect.offsetMin = new Vector2( m_lineWidth,  m_barHeight);
        }


        if(!m_hasTopBar && !m_hasBotBar)
        {
            _rect.offsetMax = new Vector2(-m_lineWidth, -m_lineWidth);
            _rect.offsetMin = new Vector2( m_lineWidth,  m_lineWidth);
        }
    }
}
