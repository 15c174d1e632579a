/*
 * Every frame, shows or hides the assigned notification object to match
 * SocialMedia.HasNewMessages.
 */
using UnityEngine;

public class NewMessageNotificationToggler : MonoBehaviour
{
    [SerializeField]
    private GameObject messageNotificationObj;

    private void Start()
    {
    }

    private void Update()
    {
        if (messageNotificationObj != null)
        {
            messageNotificationObj.SetActive(SocialMedia.HasNewMessages);
        }
    }
}
