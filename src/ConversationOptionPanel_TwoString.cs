/*
 * Option panel with an extra Text for the right-hand string.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConversationOptionPanel_TwoString : ConversationOptionPanel
{
    public Text m_rightHandText;
};
