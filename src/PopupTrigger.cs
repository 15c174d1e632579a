using System.Collections.Generic;
using UnityEngine;

/**
* @class PopupTrigger
* @brief Class to trigger the popup window and set up the Window Manager
* @date 30/03/2015
*/
public class PopupTrigger : MonoBehaviour
{
    /** @brief The main heading used when opening the popup window.*/
    public string m_localisationTermHeading;

    /** @brief The body text used when opening the popup window.*/
    public string m_localisationTermBody;

    /** @brief Always updates the text from the localisation based off the localisation terms provided.*/
    public bool m_alwaysUpdateText;

    /** @brief The localisation term used when a timer is present in the body text. This will use the next exclusive text.*/
    public string m_localisationNextExclusive = "EXCLUSIVE_ITEM_SOON";

    /** @brief The component used for any text with parameterised text appended into it.*/
    [SerializeField] private DynamicLocalize m_dynamicLocalize;

    /** @brief The list of buttons to send to the window.*/
    public List<PopupPanelScript.ButtonEvent> m_buttons;

    /** @brief The time increment value.*/
    private string m_timeLocalisationVariable = "TIME_TO_EXCLUSIVE";

    /** @brief This will make the time freeze whilst the popup window is open.*/
    public bool m_freezeTime = true;

    /// <summary>
    /// Read in Start; the timer text and Translate calls use it, so GetExclusiveSoonText needs this
    /// component on the same object.
    /// </summary>
    private I2Tags m_tags = null;           // Local reference to any available tags from the localisation parser

    private PopupPanelScript m_panel;       // Local reference to any popup panel opened.

    private TimerI2Renderer m_timerRenderer;// Refrence to any timer

    /// <summary>
    /// Set only by OpenNextExclusivePopup and cleared when the popup reports a choice.
    /// </summary>
    private bool m_isNextExclusivePopup = false;  // Bool to know if it is also a 'next exclusive popup'

    // Required for string building when using the next exhlucsive building as this updates every frame
    private System.Text.StringBuilder m_valueBuilder;


    // Use this for initialization
    void Start()
    {        
        m_tags = this.gameObject.GetComponent<I2Tags>();
        m_timerRenderer = GetComponent<TimerI2Renderer>();
        m_valueBuilder = new System.Text.StringBuilder();
    }

    // Update is called once per frame
    void Update()
    {
        // Update to the new text always
        if (m_alwaysUpdateText)
        {
            if (m_panel != null)
            {                
                // Retranslates every frame while a panel is open, so changed tags or language show
                // at once.
                string heading = DynamicLocalize.Translate(m_localisationTermHeading, m_tags);

                // Store whatever the body will become
                string body = string.Empty;

                // If the localisation term starts with a <, we know its an advanced parse and not just a base term to use
                if (m_localisationTermBody.StartsWith("<"))
                {
                    // Pass it into the dynamic localize component and the entire body will fill in the extra information required
                    body = m_dynamicLocalize.ParseAndTranslate(m_localisationTermBody);
                }
                else
                {
                    // Otherwise, do it like normal
                    body = DynamicLocalize.Translate(m_localisationTermBody, m_tags);
                }

                // Set the text in the popup window
                m_panel.SetPanelText(heading, body);
            }
        }

        // If we are a next exclusive popup, update the variable next exclsuive time every frame.
        if (m_isNextExclusivePopup && m_panel != null && m_timerRenderer != null)
        {            
            // Rebuilds the countdown each frame, overwriting the body set by the branch above.
            string text = GetExclusiveSoonText(); 
            m_panel.SetPanelBody(text);
        }

      

    }

    /// <summary>
    /// Opens the popup window based on the parameters passed in.
    /// </summary>
    /// <param name="headingTerm">Heading for the popup window.</param>
    /// <param name="bodyTerm">Body for the popup window.</param>
    public void OpenPopupWindow(string headingTerm, string bodyTerm)
    {
        m_localisationTermHeading = headingTerm;
        m_localisationTermBody = bodyTerm;
        // A null result means no manager existed; nothing is then subscribed.
        m_panel = OpenPopupWindowInternal();
        if (m_panel != null)
        {
            m_panel.OnChosenEvent += OnPopupClosed;
        }
    }

    public void OpenPopupWindow()
    {
        m_panel = OpenPopupWindowInternal();
        if (m_panel != null)
        {
            m_panel.OnChosenEvent += OnPopupClosed;
        }
    }

    /// <summary>
    /// Opens a popup window and changes the body text to be the localisation time with a timer appended into it.
    /// Used for the 'Not Enough Currency' popup window.
    /// </summary>
    public void OpenNextExclusivePopup()
    {

        // Only relevant if the timer renderer is set.
        if (PopupWindowManager.Instance != null && m_timerRenderer != null)
        {
            string heading = DynamicLocalize.Translate(m_localisationTermHeading, m_tags);
            string body = GetExclusiveSoonText();


            // Unlike the other open paths this assumes the returned panel is not null.
            m_panel = PopupWindowManager.Instance.OpenPopup(heading, body, m_buttons, m_freezeTime);
            m_panel.OnChosenEvent += OnPopupClosed;

            m_isNextExclusivePopup = true; // Set as a next exclusive popup

        }
    }

    /// <summary>
    /// Internal function for opening a popup. This will allow the Always Update function to also update the body.
    /// </summary>
    /// <returns>The opened popup panel, or null if there is no popup window manager.</returns>
    private PopupPanelScript OpenPopupWindowInternal()
    {
        // A body term beginning with "<" goes through the DynamicLocalize instance, so that field
        // must be set for such terms.
        string heading = DynamicLocalize.Translate(m_localisationTermHeading, m_tags);

        // Store whatever the body will become
        string body = string.Empty;
        
        // If the localisation term starts with a <, we know its an advanced parse and not just a base term to use
        if (m_localisationTermBody.StartsWith("<"))
        {
            // Pass it into the dynamic localize component and the entire body will fill in the extra information required
            body = m_dynamicLocalize.ParseAndTranslate(m_localisationTermBody);
        }
        else
        {
            // Otherwise, do it like normal
            body = DynamicLocalize.Translate(m_localisationTermBody, m_tags);
        }


        if (PopupWindowManager.Instance != null)
        {
            return PopupWindowManager.Instance.OpenPopup(heading, body, m_buttons, m_freezeTime);
        }

        return null;
    }

    public void OpenRedRoomPopupWindow()
    {
        string heading = DynamicLocalize.Translate(m_localisationTermHeading, m_tags);

        string body = DynamicLocalize.Translate(m_localisationTermBody, m_tags);
        // This overload uses the panel's default freeze setting and keeps no reference, so the
        // Update refresh never applies.
        PopupWindowManager.Instance.OpenPopup(heading, body, m_buttons);
    }

    /// <summary>
    /// Called when the popup window is closed. 
    /// </summary>
    /// <param name="panel">The panel being closed.</param>
    /// <param name="button">The button being pressed.</param>
    private void OnPopupClosed(PopupPanelScript panel, PopupPanelScript.ButtonID button)
    {
        // Unsubscribed so the destroyed panel keeps no handler pointing back here.
        panel.OnChosenEvent -= OnPopupClosed;
        m_panel = null;

        m_isNextExclusivePopup = false;
    }

    private string GetExclusiveSoonText()
    {
        // Fetch the current next exclusive string using the string builder.
        m_timerRenderer.I2TranslateTimer("COUNTDOWN", m_valueBuilder);

        // We must append it into the right localisation variable. TIME_TO_EXCLUSIVE
        // We will always also return to a base mode, so we can append the localisation and re-translate accordingly
        m_tags.SetVariable(m_timeLocalisationVariable, m_valueBuilder.ToString(), false);
    
        // Translated after the variable is set, so the term picks up the new time.
        string translation = DynamicLocalize.Translate(m_localisationNextExclusive, m_tags);

        // Reset the value builder. 
        m_valueBuilder.Length = 0;

        return translation;
    }

}
