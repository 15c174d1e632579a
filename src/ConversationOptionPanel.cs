/*
 * Turns a button click into a conversation step. On Start it subscribes to the Button on the same
 * object, which must be present, and each click invokes whatever UnityEvent has been assigned to
 * ConversationEvents.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;

public class ConversationOptionPanel : MonoBehaviour
{
    public Text m_text;
    public GameObject m_container;
    public UnityEngine.Color m_textColour;

    public UnityEvent ConversationEvents
    {
        get;
        set;
    }

    public void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OnClickListener);
    }

    public void OnClickListener()
    {
        if (ConversationEvents != null)
        {
            ConversationEvents.Invoke();
        }
    }
}
