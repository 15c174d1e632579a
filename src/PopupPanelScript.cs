using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/** 
* @class PopupPanelScript
* @brief Class to set up the actual popup window.
* @date 30/03/2015
*/
public class PopupPanelScript : MonoBehaviour
{
    public enum ButtonID
    {
        OK,
        Cancel,
        Yes,
        No
    }

    /** @brief The text body of the 'Heading' component of the popup window.*/
    public Text m_panelTextHeading;

    /** @brief The text body of the 'Body' component of the popup window.*/
    public Text m_panelTextBody;

    /** @brief The canvas group which holds all componenets of the popup window.*/
    public CanvasGroup m_canvasGroup;

    /** @brief Main reference script holding the button references for the popup window.*/
    public ButtonReference[] m_buttons;

    /** @brief Outside reference event used when a popup button was chosen and we want to perform a certain function.*/
    public event Action<PopupPanelScript, ButtonID> OnChosenEvent;  // Notifies listeners of susccess

    /// <summary>
    /// Kept so OpenPopup can reapply the text after SetPanelText was called before opening.
    /// </summary>
    private string m_heading;   // Maintains the heading used for this window.
    private string m_body;      // Maintains the body used for this window.

    [Serializable]
    public class ButtonEvent
    {
        public ButtonID m_buttonID;                 // The button ID assigned to this instance
        public UnityEngine.Events.UnityEvent m_buttonEvent; // The event you want to attach to this button
    }

    /// <summary>
    /// Kept so OpenPopup can reapply the same button list.
    /// </summary>
    private List<ButtonEvent> m_instanceButtons;    // Main list responsible for mainting the buttons from the main popup trigger event

    [Serializable]
    public class ButtonReference
    {
        public ButtonID m_buttonID;         // The button ID expected from the window
        public GameObject m_buttonObject;   // The real reference to the object within the popup window
    }

    /** This will make the time freeze whilst the popup window is open. */
    public bool m_freezesTime = true;

    private Dictionary<ButtonID, GameObject> m_buttonDictionary = new Dictionary<ButtonID, GameObject>();   // Dictionary for storing each button reference event
    private Dictionary<ButtonID, UnityEvent> m_buttonEventDictionary = new Dictionary<ButtonID, UnityEvent>(); // Dictionary for storing each button UnityEvent

    /// <summary>
    /// While false, the device back key does nothing for this popup.
    /// </summary>
    private bool m_backButtonSet = false;           // Handles a button function for the back button on device
    private ButtonID m_backButtonID = ButtonID.Cancel; // Default cancel 

    /// <summary>
    /// Every button starts hidden; SetButtons turns on only the ones requested.
    /// </summary>
    void Awake()
    {      
        // If the button dictionary is empty, fetch all references
        if (m_buttonDictionary.Count == 0)
        {
            FindButtons();
        }
    }

    void Update()
    {
        // On Android the back key is reported as KeyCode.Escape.
        if (m_backButtonSet)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnButtonClicked(m_backButtonID);
            }
        }
    }

    /// <summary>
    /// Sets the panel heading and body to the one supplied.
    /// </summary>
    /// <param name="heading">The main header for the popup window.</param>
    /// <param name="body">The text body for the popup window.</param>
    public void SetPanelText(string heading, string body)
    {
        // Stored as well as shown so a later OpenPopup call can rewrite the same strings.
        m_heading = heading;
        m_body = body;
        m_panelTextHeading.text = m_heading;
        m_panelTextBody.text = m_body;
    }

    public void SetPanelBody(string body)
    {
        // Only the body changes; this is used for the countdown text refreshed every frame.
        m_body = body;
        m_panelTextBody.text = m_body;
    }

    /// <summary>
    /// Finds and adds references to buttons in the buttons array. Deactivates each reference once set. 
    /// </summary>
    public void FindButtons()
    {
        // Clearing first lets this run again, but two references with the same ID still throw on
        // Add.
        m_buttonDictionary.Clear();
        for (int i = 0; i < m_buttons.Length; ++i)
        {
            m_buttonDictionary.Add(m_buttons[i].m_buttonID, m_buttons[i].m_buttonObject);
            // Every known button is hidden; SetButtons reactivates the ones it needs.
            m_buttons[i].m_buttonObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up the buttons to use based off which ones were passed in, and deactivates the ones which are not being used in this instance.
    /// </summary>
    /// <param name="buttons">Reference of buttons we want to activate.</param>
    public void SetButtons(List<ButtonEvent> buttons)
    {
        // This shouldn't be possible, but added as a failsafe
        if (m_buttonDictionary.Count == 0)
        {
            FindButtons();
        }

        // Keep track of which buttons we're using and the number
        bool okButtonUsed = false;
        bool cancelButtonUsed = false;
        bool yesButtonUsed = false;
        bool noButtonUsed = false;

        int numButtonsUsed = 0; // A count of how many buttons used

        ButtonID lastButtonUsed = ButtonID.Cancel;  // Not relevant

        // OpenPopup passes this same list back in, so clearing the event dictionary below is what
        // stops Add from throwing on the second pass.
        m_instanceButtons = buttons;
        m_buttonEventDictionary.Clear();

        // For each button in the list
        for (int i = 0; i < buttons.Count; ++i)
        {
            ButtonID id = buttons[i].m_buttonID;    // Set the local id
            // IDs with no matching button or with a null object are skipped, so they neither count
            // nor can be clicked.
            if (m_buttonDictionary.ContainsKey(id))
            {
                GameObject buttonGameObject = m_buttonDictionary[id];
                if (buttonGameObject != null)
                {
                    buttonGameObject.SetActive(true);
                    // A duplicate ID in the list throws here, so the used flags only guard the
                    // count.
                    m_buttonEventDictionary.Add(id, buttons[i].m_buttonEvent);
                    switch (id)
                    {
                        case ButtonID.OK:
                        {
                            if (!okButtonUsed)
                            {
                                okButtonUsed = true;
                                ++numButtonsUsed;
                            }
                            lastButtonUsed = id;
                            break;
                        }
                        case ButtonID.Cancel:
                        {
                            if (!cancelButtonUsed)
                            {
                                cancelButtonUsed = true;
                                ++numButtonsUsed;
                            }
                            lastButtonUsed = id;
                            break;
                        }
                        case ButtonID.Yes:
                        {
                            if (!yesButtonUsed)
                            {
                                yesButtonUsed = true;
                                ++numButtonsUsed;
                            }
                            lastButtonUsed = id;
                            break;
                        }
                        case ButtonID.No:
                        {
                            if (!noButtonUsed)
                            {
                                noButtonUsed = true;
                                ++numButtonsUsed;
                            }
                            lastButtonUsed = id;
                            break;
                        }
                    }
                }
            }
        }

        // Back-key behaviour: Cancel if present; else a lone button; else No when the pair is Yes
        // and No. Any other set leaves the back key inactive.
        ResetBackButton();

        // A cancel button in any circumstance will always be the button on the device back button
        if (cancelButtonUsed)
        {
            SetBackButton(ButtonID.Cancel);
        }
        else
        {
            switch (numButtonsUsed)
            {
                case 1:
                {
                    // For example a single OK button makes the back key act as OK.
                    SetBackButton(lastButtonUsed);
                    break;
                }
                case 2:
                {
                    // If there are two buttons

                    // If yes and no are the buttons used, then no acts as cancel
                    if (yesButtonUsed)
                    {
                        if (noButtonUsed)
                        {
                            SetBackButton(ButtonID.No);
                        }
                    }
                    break;
                }
                case 3:
                {
                    break;
                }
            }
        }
    }

    // Resets the back button to null, will not trigger any event on back button press
    private void ResetBackButton()
    {
        m_backButtonSet = false;
        m_backButtonID = ButtonID.Cancel;
    }

    // Sets the back button
    private void SetBackButton(ButtonID id)
    {
        m_backButtonSet = true;
        m_backButtonID = id;
    }

    /// <summary>
    /// Open the popup window and assign the body and button objects.
    /// </summary>
    public void OpenPopup()
    {
        SetPanelText(m_heading, m_body);

        if (m_instanceButtons != null)
        {
            SetButtons(m_instanceButtons);
        }

        if (m_freezesTime)
        {
            // Pausing stops scaled time globally; ClosePopup sets it back to 1 regardless of any
            // earlier value.
            Time.timeScale = 0;

        }
        gameObject.SetActive(true);

    }

    /// <summary>
    /// Close the popup window and clean it up.
    /// </summary>
    public void ClosePopup()
    {
        if (m_freezesTime)
        {
            Time.timeScale = 1;
        }

        // Stops further clicks on this frame before the object goes away at end of frame.
        m_canvasGroup.interactable = false;


        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Delegate function on clicking a Button Event in the ButtonEvents list.
    /// </summary>
    /// <param name="button">The button that was clicked.</param>
    public void OnButtonClicked(ButtonID button)
    {

        // Listeners run before the button's own UnityEvent and before closing, so they still see
        // the panel alive.
        if (OnChosenEvent != null)
        {
            OnChosenEvent(this, button);
        }

        // The indexer throws if the ID was never set up by SetButtons, for example a back key or
        // click for a button not in the list.
        if (m_buttonEventDictionary[button] != null)
        {
            m_buttonEventDictionary[button].Invoke();
        }

        ClosePopup();

    }

    /// <summary>
    /// Use this when you click the OK button in the popup window.
    /// </summary>
    public void OnOKClicked()
    {
        // Only the OK button posts a click sound here.
        AkSoundEngine.PostEvent("ui_ECL_button_generic", gameObject);
        OnButtonClicked(ButtonID.OK);
    }

    /// <summary>
    /// Use this when you click the Cancel button in the popup window.
    /// </summary>
    public void OnCancelClicked()
    {       
        OnButtonClicked(ButtonID.Cancel);
    }

    /// <summary>
    /// Use this when you click the Yes button in the popup window.
    /// </summary>
    public void OnYesClicked()
    {           
        OnButtonClicked(ButtonID.Yes);
    }

    /// <summary>
    /// Use this when you click the No button in the popup window.
    /// </summary>
    public void OnNoClicked()
    {            
        OnButtonClicked(ButtonID.No);
    }

  
}
