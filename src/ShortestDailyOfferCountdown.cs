/*
 * Shows a countdown for the active offer trigger with the least time left and hides itself when
 * there is none. It subscribes to the manager's new-offer event in Start and unsubscribes in
 * OnDestroy. Every frame it polls the remaining time and moves to the next shortest trigger once
 * the current one reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShortestDailyOfferCountdown : MonoBehaviour
{
    [SerializeField]
    private Text m_timerText;

    private OfferTriggerManager m_triggerManager;
    private string m_triggerd;
    private int m_timeRemainng;

    void Start()
    {
        m_triggerManager = OfferTriggerManager.Instance;
        m_triggerManager.RegisterEvent(UpdateTrigger);
        UpdateTrigger(m_triggerManager.GetLeastTimeTrigger());
    }

    protected void Update()
    {
        m_timeRemainng = OfferTriggerManager.Instance.GetRemainingTime(m_triggerd);
        if (m_timeRemainng <= 0)
        {
            UpdateTrigger(m_triggerManager.GetLeastTimeTrigger());
        }
        else
        {
            TimeSpan time = TimeSpan.FromSeconds(m_timeRemainng);
            string dayCount = string.Empty;
            // Days are added only when present: 90061 seconds shows 1:01:01:01, and 3661 shows
            // 01:01:01.
            if (time.Days > 0)
                dayCount = time.Days + ":";
            m_timerText.text = dayCount + string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        }
    }

    public void UpdateTrigger(string triggerId)
    {
        if (!string.IsNullOrEmpty(triggerId))
        {
            int myRemainng = m_triggerManager.GetRemainingTime(m_triggerd);
            // Switches only when the current trigger has run out or the new one ends sooner.
            if (myRemainng == 0 || myRemainng > m_triggerManager.GetRemainingTime(triggerId))
            {
                m_triggerd = triggerId;
                this.gameObject.SetActive(true);
            }
        }
        else
        {
            // Once the object is inactive Update stops running, so only a new-offer event can show
            // it again.
            this.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        m_triggerManager.UnregisterEvent(UpdateTrigger);
    }
}
