/*
 * Top panel view with header and body texts. On Start it looks for the body Text on the body panel
 * itself, then among its children, and adds a TeleTypeText there if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConversationTopPanel : MonoBehaviour
{
 
    public Text         m_header;
    public Text         m_text;
    public GameObject   m_headerPanel;
    public GameObject   m_bodyPanel;

    void Start()
    {
        Text bodyText = m_bodyPanel == null ? null : m_bodyPanel.GetComponent<Text>();
        if (bodyText == null && m_bodyPanel != null)
        {
            bodyText = m_bodyPanel.GetComponentInChildren<Text>();
        }

        if (bodyText && bodyText.gameObject.GetComponent<TeleTypeText>() == null)
        {
            bodyText.gameObject.AddComponent<TeleTypeText>();
        }
    } 
}
