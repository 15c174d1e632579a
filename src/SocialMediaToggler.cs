/*
 * Stores where the message panel was opened from and the click location in static properties, then
 * raises ToggleGlitter; SocialMediaUI opens or closes the panel in response and reports both
 * values to analytics.
 */
using UnityEngine;

public class SocialMediaToggler : MonoBehaviour 
{
    static public string FromWhere { get; set; }
    static public string ClickLocation { get; set; }

    public void SetFromWhere(string fromWhere)
    {
        SocialMediaToggler.FromWhere = fromWhere;
    }

    public void ToggleSocialMediaPanel(string clickLocation)
    {
        ClickLocation = clickLocation;
        // Tell SMUI to self-update
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.ToggleGlitter);
    }

    public void TurnOffSocialMediaPanel()
    {
    }
}
