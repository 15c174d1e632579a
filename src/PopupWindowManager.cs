using System.Collections.Generic;
using UnityEngine;

/** 
* @class PopupWindowManager
* @brief Main class to manager the popup windows. Use PopupTrigger to assign the correct information.
* @date 30/03/2015
*/
public class PopupWindowManager : MonoBehaviour
{
    /** @brief Principal reference to the popup window panel. This will be cloned per request.*/
    public PopupPanelScript m_reference;

    /** @brief Global reference to the main canvas. Toggle off by default in the inspector window */
    public Canvas m_canvas;

    /** @brief Self explanatory. Static instance singleton functionality.*/
    private static PopupWindowManager m_instance;

    /** @brief Use to ensure the canvas is closed if all popups are closed.*/
    public int m_popupsOpen = 0;

    /** @brief Static instance singleton functionality. */
    public static PopupWindowManager Instance
    {
        // Null until the first manager's Awake has run; callers check for that.
        get { return m_instance; }
    }

    void Awake()
    {
        if (m_instance == null)
        {
            // The first instance survives scene loads; any later copy destroys itself.
            EnsureObjectInScene.TouchPrefab(m_reference.gameObject, gameObject.transform.root.gameObject.scene);
            DontDestroyOnLoad(this.gameObject);
            m_instance = this;
            Initialise();
        }
        else if (m_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    private void Initialise()
    {
        // Canvas stays hidden until a popup opens; the template panel is never shown.
        m_canvas.gameObject.SetActive(false);

        m_reference.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the popup window.
    /// </summary>
    public void OpenPopup(string heading, string body, List<PopupPanelScript.ButtonEvent> buttons)
    {
        // Show the manager object
        m_canvas.gameObject.SetActive(true);

        // Create an actual instance from the reference panel - leave the reference as is
        GameObject popupObject = Instantiate(m_reference.gameObject) as GameObject;

        // Assign the popup script
        PopupPanelScript panel = popupObject.GetComponent<PopupPanelScript>();

        panel.SetPanelText(heading, body);
        panel.SetButtons(buttons);

        // false keeps the panel's local layout instead of its world position.
        panel.transform.SetParent(m_canvas.transform, false);

        // Subscribed before OpenPopup so a close during opening is still counted.
        panel.OnChosenEvent += OnPopupClosed;
        panel.OpenPopup();

        // Paired with the decrement in OnPopupClosed; a panel destroyed without a choice would
        // leave this count high.
        m_popupsOpen++;
    }

    /// <summary>
    /// Opens the popup window, and supplies the option to freeze the time.
    /// </summary>
    public PopupPanelScript OpenPopup(string heading, string body, List<PopupPanelScript.ButtonEvent> buttons, bool freeze)
    {
        // Show the manager object
        m_canvas.gameObject.SetActive(true);

        // Create an actual instance from the reference panel - leave the reference as is
        GameObject popupObject = Instantiate(m_reference.gameObject) as GameObject;

        // Assign the popup script
        PopupPanelScript panel = popupObject.GetComponent<PopupPanelScript>();

        panel.SetPanelText(heading, body);
        panel.SetButtons(buttons);

        // Set before OpenPopup, which is where the freeze is applied.
        panel.m_freezesTime = freeze;

        panel.transform.SetParent(m_canvas.transform, false);

        panel.OnChosenEvent += OnPopupClosed;
        panel.OpenPopup();

        m_popupsOpen++;
        return panel;
    }

    /// <summary>
    /// Called when the popup window is closed. 
    /// </summary>
    /// <param name="panel">The panel being closed.</param>
    /// <param name="button">The button being pressed.</param>
    private void OnPopupClosed(PopupPanelScript panel, PopupPanelScript.ButtonID button)
    {
        panel.OnChosenEvent -= OnPopupClosed;
        m_popupsOpen--;

        // Close the entire canvas if all popups are closed to avoid unecessary processing
        if (m_popupsOpen == 0)
        {
            // For example two popups open then both closed bring the count 2, 1, 0 and hide the
            // canvas.
            m_canvas.gameObject.SetActive(false);
        }
    }
}
