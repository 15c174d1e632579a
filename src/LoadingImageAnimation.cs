/*
 * Animates an Image's fill back and forth: at 0.5 per second the fill goes from 0 to 1 in two
 * seconds, then reverses.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingImageAnimation : MonoBehaviour
{
	[SerializeField]
	private float m_rotationSpeed = 0.5f;
	
	private Image m_image;

	private void Awake()
	{
		m_image = GetComponent<Image>();
	}

	private void Update()
	{
		if (m_image.fillClockwise)
			m_image.fillAmount = Mathf.Min(1, m_image.fillAmount + m_rotationSpeed * Time.deltaTime);
		else
			m_image.fillAmount = Mathf.Max(0, m_image.fillAmount - m_rotationSpeed * Time.deltaTime);

		// The clamps above make these exact comparisons reachable.
		if (m_image.fillAmount == 0 || m_image.fillAmount == 1)
			m_image.fillClockwise = !m_image.fillClockwise;
	}
}
