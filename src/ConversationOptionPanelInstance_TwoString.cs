/*
 * Adds a right-hand text term, filled only when the spawned panel is a
 * ConversationOptionPanel_TwoString; any other panel has its main text replaced with an error
 * message.
 */
using UnityEngine;

public class ConversationOptionPanelInstance_TwoString : ConversationOptionPanelInstance
{
    public string m_rightHandtextTerm;

    public override void Populate(ConversationOptionPanel panel, I2Tags tags)
    {
        base.Populate(panel, tags);
        var twoString = panel as ConversationOptionPanel_TwoString;
        if (twoString == null)
        {
            panel.m_text.text = "[Error: Needs TwoString Panel]";
            return;
        }

        if (twoString.m_rightHandText != null)
        {
            UI.Sources.TextWithIcon.m_currentlyPopulatingDynamicText = twoString.m_rightHandText;
            twoString.m_rightHandText.text = DynamicLocalize.Translate(m_rightHandtextTerm, tags);
        }
    }
};
