/*
 * Publishes through a static flag whether this background is enabled, and raises a static event
 * each time it becomes enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadingBackgroundScript : MonoBehaviour
{
    [SerializeField]
    private RawImage m_BackgroundImage;
    [SerializeField]
    private GameObject m_screenElements;
    [SerializeField]
    private GameObject m_loadingAnimation;
    
    [SerializeField]
    private GameObject m_hintGameObject;
    [SerializeField]
    private GameObject m_gameLogos;
    [SerializeField]
    private UnityEvent m_hintSystem;

    public static bool BlurScreenActive { get; set; }

    public static event Action OnBlurScreenActivated;
    private bool initialScreenBlocked;

    private void OnEnable()
    {
        BlurScreenActive = true;
        // The null check skips raising the event when nobody is subscribed. The flag is set first,
        // so handlers already see it as true.
        if (OnBlurScreenActivated != null)
            OnBlurScreenActivated();
    }

    private void OnDisable()
    {
        BlurScreenActive = false;
    }
}
