/*
 * Offsets a UI element by fractions of the canvas size when the canvas aspect exceeds
 * m_minResolution, and otherwise restores its authored anchored position.
 */
using UnityEngine;


public class UIScreenPadder : MonoBehaviour
{
    [SerializeField]
    private float m_heightPadPercentage;

    [SerializeField]
    private float m_widthPadPercentage;

    [SerializeField]
    private RectTransform m_canvasRect;

    [SerializeField]
    private float m_minResolution;

    private Vector2 m_originalAnchoredPosition;

	private void Awake()
	{
		RectTransform componentRect = GetComponent<RectTransform>();
		// The position is captured once in Awake, so each OnEnable starts from the authored
		// position and repeated enables do not add up.
		if (componentRect != null)
		{
			m_originalAnchoredPosition = componentRect.anchoredPosition;
		}
	}

    void OnEnable()
    {
        RectTransform componentRect = GetComponent<RectTransform>();
        if (componentRect != null)
        {
            Rect canvasRect = m_canvasRect.rect;
            float aspectRatio = canvasRect.width/canvasRect.height;
            // For example, a 2000 by 900 canvas has an aspect of 2.22; with m_minResolution 2 and
            // m_widthPadPercentage 0.05, x moves by 100.
            if (aspectRatio>m_minResolution)
            {
                Vector2 newPosition = componentRect.anchoredPosition;

                newPosition.x = m_originalAnchoredPosition.x + canvasRect.width * m_widthPadPercentage;
                newPosition.y = m_originalAnchoredPosition.y + canvasRect.height * m_heightPadPercentage;

                componentRect.anchoredPosition = newPosition;
            }
            else
            {
                componentRect.anchoredPosition = m_originalAnchoredPosition;
            }
        }
    }
}
