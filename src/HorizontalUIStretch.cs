/*
 * Stretches a RectTransform horizontally once, at start, by the screen aspect divided by the
 * scaler's reference aspect: a 1600x900 reference on a 2400x1080 screen gives 1.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalUIStretch : MonoBehaviour 
{
	[SerializeField]
	private CanvasScaler m_canvasScaler;
	[SerializeField]
	private RectTransform m_stretch;
	
	private void Start()
	{
		float niceAspectRatio = m_canvasScaler.referenceResolution.x / m_canvasScaler.referenceResolution.y;
		float currentAspectRatio = (float)Screen.width / (float)Screen.height;
		float aspectRatioMultiplier = currentAspectRatio / niceAspectRatio;
		Vector3 scale = m_stretch.localScale;
		scale.x = aspectRatioMultiplier;
		m_stretch.localScale = scale;
	}
}
