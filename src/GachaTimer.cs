/*
 * Drives the free-gacha button from the player's countdown. Once the injected API reports it is
 * initialised, Update reads PlayerProfile.TimeToGacha in seconds. While that is positive, it shows
 * an HH:MM:SS timer and periodically checks the advert renderer. When the countdown runs out, it
 * hides the timer, shows the free text and raises m_onGachaAvailable.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GachaTimer : MonoBehaviour
{
    [Inject] private GalvodorApiGeneral m_galvodorApiGeneral;
    [Inject] private PlayerProfile m_playerProfile;
    [SerializeField] private Button m_freeGachaButton;
    [SerializeField] private Text m_timerText;

    [SerializeField] private GameObject m_FreeText;
    [SerializeField] private Image m_timerIcon;

    [SerializeField] private UnityEvent m_onGachaAvailable;
    [SerializeField] private AdvertRenderer m_advertRenderer;

    [SerializeField] private GameObject m_nothingBlocker;

    /// <summary>
    /// Starts at m_adCheckFrequency so the first countdown frame runs a check at once.
    /// </summary>
    private float m_timeAccumulator;
    /// <summary>
    /// Lets m_onGachaAvailable fire once when the countdown ends; it is re-armed by
    /// UpdateAdControl, which only runs while counting down.
    /// </summary>
    private bool m_showAd;
    [SerializeField] private float m_adCheckFrequency = 1.0f;

    void Awake()
    {
        m_timeAccumulator = m_adCheckFrequency;
        m_showAd = true;
    }

    void UpdateAdControl()
    {
        m_timeAccumulator += Time.deltaTime;

        if (m_timeAccumulator >= m_adCheckFrequency)
        {
            // Subtracting keeps the leftover time, so checks stay on the interval even with uneven
            // frame times.
            m_timeAccumulator -= m_adCheckFrequency;
            if (m_advertRenderer != null)
            {
                m_advertRenderer.CheckRenderer();
            }

            m_showAd = true;
        }
    }

    void Update()
    {
        if (m_galvodorApiGeneral.Initialised)
        {
            int timeToGacha = m_playerProfile.TimeToGacha;
            System.TimeSpan t = System.TimeSpan.FromSeconds(timeToGacha);

            if (timeToGacha > 0)
            {
                UpdateAdControl();
                m_timerText.enabled = true;
                // Example: 3725 seconds shows as 01:02:05.
                m_timerText.text = string.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);

                if (m_timerIcon != null && m_FreeText != null)
                {
                    m_timerIcon.enabled = true;
                    m_FreeText.SetActive(false);
                }
            }
            else
            {
                if (m_showAd)
                {
                    m_showAd = false;
                    if (m_onGachaAvailable != null)
                    {
                        m_onGachaAvailable.Invoke();
                    }
                }

                m_timerText.enabled = false;

                if (m_timerIcon != null && m_FreeText != null)
                {
                    m_timerIcon.enabled = false;
                    m_FreeText.SetActive(true);
                }
            }

            if (m_freeGachaButton != null)
            {
                // The button is enabled only when the count is exactly zero, and otherwise the
                // blocker covers it.
                if (timeToGacha == 0)
                {
                    m_freeGachaButton.interactable = true;
                    if (m_nothingBlocker != null)
                    {
                        m_nothingBlocker.SetActive(false);
                    }
                }
                else
                {
                    m_freeGachaButton.interactable = false;
                    if (m_nothingBlocker != null)
                    {
                        m_nothingBlocker.SetActive(true);
                    }
                }
            }
        }
    }
}
