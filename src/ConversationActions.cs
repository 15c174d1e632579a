/*
 * Starts a conversation by forwarding the request to the given conversation script.
 */
using UnityEngine;

public class ConversationActions : MonoBehaviour
{
    public void BeginConversation(ConversationScript conversation)
    {
        conversation.ConversationStart();
    }
}
