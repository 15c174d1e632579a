using System;
using UnityEngine;
using UnityEngine.UI;


/* Class:           OptionsMenuScript
 * Description:     Controls the options sidebar in the menu screen 
 */
public class OptionsMenuScript : MonoBehaviour
{
    public Text version;    // Contains a refrence to the game's current version and is set in the inspector.


    // Use this for initialization
    void Start()
    {
        // The sidebar starts visible only when a restore is required, otherwise it stays hidden
        // until an OpenOptionsMenu event arrives.
        bool isRequired = SuspendOptionsScript.IsRestoreRequired();
        gameObject.SetActive(isRequired);


        // Subscribing after SetActive(false) still works because Start has already run; the
        // handler is what reactivates the object later.
        GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);

        // Update version
        version.text = "v" + GameManager.Instance.Version; 
      
            
    }

    
    // Called when the gameobject is destroyed to unsubscribe from events. 
    void OnDestroy()
    {                     
        // The manager may already be torn down during scene unload or quit, so both checks guard
        // the unsubscribe.
        if (GameManager.Instance != null && GameManager.Instance.m_eventManager != null)
        {
            GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);            
        }
    }

    // Function for handling incoming events from the Game Manager
    void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        // Events other than open and close are ignored.
        switch (eventArgs.Event)
        {
            case EventManager.EventType.OpenOptionsMenu:
            {
                OpenOptionsMenu();
                break;
            }
            case EventManager.EventType.CloseOptionsMenu:
            {
                CloseOptionsMenu();
                break;
            }
        }
    }

    

    // If  the sidebar is shut, this will open it.     
    private void OpenOptionsMenu()
    {           
        gameObject.SetActive(true);      
    }

    // Closes and shuts the sidebar
    private void CloseOptionsMenu()
    {
        gameObject.SetActive(false);                 
    }

    /// <summary>
    /// Button actions raise events rather than toggling directly, so every subscriber sees the same
    /// open or close.
    /// </summary>
    public void OpenOptionsMenuAction()
    {
        GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenOptionsMenu); 
    }

    public void CloseOptionsMenuAction()
    {
        GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseOptionsMenu);
                
    }
}
