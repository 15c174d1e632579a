/*
 * Narrows this RectTransform once, at start, so that its aspect does not exceed m_maxAspect,
 * padding the left and right sides equally.
 */
using UnityEngine;
using UnityEngine.UI;



public class WideScreenMaxAspect : MonoBehaviour
{
    [SerializeField]
    private bool m_onAmazon = true;


    [SerializeField]
    private bool m_onAndroid = true;

    [SerializeField]
    private bool m_onIos = true;

    [SerializeField]
    private Vector2 m_maxAspect = new Vector2(16.0f, 9.0f);

    [SerializeField]
    private float iosBottomMargin = 0.05f;


    // Use this for initialization
    void Start()
    {
        // When m_onAndroid is off, Start changes nothing, whatever the platform.
        if (!m_onAndroid)
        {
            return;
        }

        RectTransform rect = GetComponent<RectTransform>();

        float aspectRatio = rect.rect.width / rect.rect.height;
        
        float maxAspectRatio = m_maxAspect.x / m_maxAspect.y;
        
        // For example, a 2400 by 900 rect with a 16:9 maximum gets a width of 1600, so the left
        // offset grows by 400 and the right edge moves in by 400.
        if (aspectRatio > maxAspectRatio)
        {
            float newWidth = rect.rect.height * maxAspectRatio;
            float widthDelta = rect.rect.width - newWidth;

            Vector2 newPadding = rect.offsetMin + new Vector2(widthDelta * 0.5f, 0);
            Vector2 newPadding2 = rect.offsetMax - new Vector2(widthDelta * 0.5f, 0);
            rect.offsetMin = newPadding;
            rect.offsetMax = newPadding2;
        }
    }
}
