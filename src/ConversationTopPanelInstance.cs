/*
 * Fills a spawned top panel's header and body from localization terms and moves each Text under
 * its panel. For a Prodancer conversation, the body comes from the first non-empty term list whose
 * condition holds, based on the player's stored times or dress rehearsal availability. A term is
 * picked from it at random, and the meeting time is then saved. Otherwise the body joins a term
 * list, picks a random term, or uses the single term.
 */
using System;
using UnityEngine;
using FullInspector;
using Zenject;

public class ConversationTopPanelInstance : BaseBehavior
{
    public ConversationTopPanel m_topPanelToUse;
    public string m_headerTerm;
    public string m_textTerm;
    public string[] m_TextTermList;
    public string[] m_randomList;
    public string[] m_longAbsence;
    public string[] m_secondSessionToday;
    public string[] m_dressRehearsal;
    public string[] m_NoDressRehearsal;

    [Inject] private PlayerProfile m_playerProfile;

    public bool isProdancerConversation;

    void Start()
    {
    }

    public virtual void Populate(ConversationTopPanel panel, I2Tags tags)
    {
        if(isProdancerConversation)
        {
            panel.m_header.text = DynamicLocalize.Translate(m_headerTerm, tags);
            panel.m_header.transform.SetParent(panel.m_headerPanel.transform, false);
            // The checks run in order and the first match wins. The long-absence case needs a
            // recorded meeting (0 means none) more than 604800 timestamp units ago. The
            // second-session case needs the session to have started less than 86400 after the last
            // session end and the last meeting to be more than 86400 ago. Random.Range with int
            // bounds excludes the upper bound, so every chosen index lies inside its array.
            if (m_longAbsence != null && m_longAbsence.Length > 0 && DateTime.UtcNow.GetUnixTimestamp() - m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer > 604800 && m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer != 0)
                panel.m_text.text = DynamicLocalize.Translate(m_longAbsence[UnityEngine.Random.Range(0, m_longAbsence.Length)], tags);
            else if (m_secondSessionToday != null && m_secondSessionToday.Length > 0 && BootstrapScript.SessionStartTime.GetUnixTimestamp() - m_playerProfile.AnalyticsInfo.sessionEndTime < 86400 && m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer != 0 && (DateTime.UtcNow.GetUnixTimestamp() - m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer > 86400))
                panel.m_text.text = DynamicLocalize.Translate(m_secondSessionToday[UnityEngine.Random.Range(0, m_secondSessionToday.Length)], tags);
            else if (m_dressRehearsal != null && m_dressRehearsal.Length > 0 && GameManager.Instance.DressRehearsalAvailable)
                panel.m_text.text = DynamicLocalize.Translate(m_dressRehearsal[UnityEngine.Random.Range(0, m_dressRehearsal.Length)], tags);
            else if (m_NoDressRehearsal != null && m_NoDressRehearsal.Length > 0 && !GameManager.Instance.DressRehearsalAvailable)
                panel.m_text.text = DynamicLocalize.Translate(m_NoDressRehearsal[UnityEngine.Random.Range(0, m_NoDressRehearsal.Length)], tags);
            else if (m_randomList != null && m_randomList.Length > 0)
                panel.m_text.text = DynamicLocalize.Translate(m_randomList[UnityEngine.Random.Range(0, m_randomList.Length)], tags);
            else
                panel.m_text.text = DynamicLocalize.Translate(m_textTerm, tags);
            panel.m_text.transform.SetParent(panel.m_bodyPanel.transform, false);

            // Saved after the text is chosen, so the next Populate measures absence from this
            // meeting.
            m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer = DateTime.UtcNow.GetUnixTimestamp();
        }
        else
        {
            panel.m_header.text = DynamicLocalize.Translate(m_headerTerm, tags);
            panel.m_header.transform.SetParent(panel.m_headerPanel.transform, false);
            if (m_TextTermList != null && m_TextTermList.Length > 0)
            {
                // Each term is followed by a newline, so terms A and B give "A\nB\n", ending with
                // a trailing line break.
                string text = string.Empty;
                for (int i = 0; i < m_TextTermList.Length; i++)
                {
                    text += DynamicLocalize.Translate(m_TextTermList[i], tags) + "\n";
                }
                panel.m_text.text = text;
            }
            else if (m_randomList != null && m_randomList.Length > 0)
                panel.m_text.text = DynamicLocalize.Translate(m_randomList[UnityEngine.Random.Range(0, m_randomList.Length)], tags);
            else
                panel.m_text.text = DynamicLocalize.Translate(m_textTerm, tags);
            panel.m_text.transform.SetParent(panel.m_bodyPanel.transform, false);
        }
    }
}
