/*
 * Describes one conversation option: a condition that can hide it, the panel prefab and text term
 * that show it, and the action it runs. ConversationState tests the condition, spawns a panel and
 * calls Populate, and ActiveUpdate repeats Populate every frame when m_alwaysUpdateText is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class ConversationOptionPanelInstance : MonoBehaviour
{
    [System.Serializable]
    public class ConditionEvent: UnityEvent<RefBool>{ }

    public ConditionEvent           m_condition;
    public ConversationOptionPanel  m_optionPanelToUse;
    public string                   m_textTerm;
    public UnityEvent               m_action;
    public bool                     m_alwaysUpdateText;
    public GameObject               m_containerIns;

    public class RefBool
    {
        public RefBool() { value = true; }
        public bool value;
    }

    private void Start()
    {
        if (m_optionPanelToUse)
        {
            m_optionPanelToUse.m_container = m_containerIns;
        }
    }

    public void ActiveUpdate(ConversationOptionPanel panel, I2Tags tags)
    {
        if (m_alwaysUpdateText && panel != null && m_textTerm != null)
        {
            Populate(panel, tags);
        }
    }

    public virtual void Populate(ConversationOptionPanel panel, I2Tags tags)
    {
        UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText = panel.m_text;
        panel.m_text.text = DynamicLocalize.Translate(m_textTerm, tags);
    }
};
