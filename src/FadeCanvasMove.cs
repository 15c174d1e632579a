/*
 * Shows the fade by sliding m_container vertically: ApplyFade sets its anchored y to (1 -
 * m_currentValue) times its rect height, so a 200-unit-high container at value 0.25 sits at y 150
 * and at value 1 at y 0.
 */
using UnityEngine;

public class FadeCanvasMove : FadeCanvasBase 
{
	private RectTransform m_rectTransform;

	public GameObject m_container;

	private void Start()
	{
		m_rectTransform = m_container.GetComponent<RectTransform>();
	}

	protected override void ApplyFade()
	{
		switch (m_state)
		{
			case State.Off:
			case State.FadingOut:
				break;

			case State.FadingIn:
				break;

			case State.FadingInWithGUI:
				break;

			case State.On:
				break;
		}

		Vector2 pos = m_rectTransform.anchoredPosition;
		pos.y = (1f - m_currentValue) * m_rectTransform.rect.height;
		m_rectTransform.anchoredPosition = pos;
	}
}
