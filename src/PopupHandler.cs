/*
 * Represents one popup registered with a PopupManager, which shows one popup at a time by priority
 * and calls back TurnOn, AllowOn, TurnOff and SetCurrentlyActive. Opening and closing use the open
 * and close UnityEvents when they have inspector listeners; otherwise they toggle the container or
 * the object. m_onHold marks a popup the manager has set aside: Update keeps its object disabled
 * while the flag is set. With m_enableThroughRequest set, enabling does nothing unless it came
 * through OpenIfHighEnoughPriority.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupHandler : MonoBehaviour
{
    [SerializeField]
    private PopupManager m_popupManager;

    [SerializeField]
    private GameObject m_popupContainer;

    [SerializeField]
    private int m_priority;

    [SerializeField]
    private UnityEvent m_closeAction;

    [SerializeField]
    private UnityEvent m_openAction;

    [SerializeField]
    private bool m_CurrentlyActive;

    private bool m_startedenabled = false;

    [SerializeField]
    private bool m_onHold;

    [SerializeField]
    private bool m_enableThroughRequest = false;

    private bool m_enablingViaScript = false;

    void OnDisable()
    {
        // A held popup stays registered so it can return when higher popups close; any other popup
        // leaves the manager when disabled.
        if(m_popupManager != null && !m_onHold)  m_popupManager.DisablePopup(this, m_onHold);
        if(m_CurrentlyActive)
        {
            m_CurrentlyActive = false;
            m_popupManager.DisablePopup(this, m_onHold);
        }
    }

    // Use this for initialization
    void Start ()
    {
        // A manager assigned in the inspector is kept. Otherwise the scene is searched, and an
        // error is logged if none is found.
        if (m_popupManager == null)
        {
            m_popupManager = FindObjectOfType<PopupManager>();
            if (m_popupManager == null)
            {
                Debug.LogError("Using popup handlers but this scene contains no manager");
            }
        }

    }

    void OnEnable()
    {
        // The request flag is consumed here, so only one enable counts as requested; the request
        // path has already registered the popup.
        if (m_enableThroughRequest)
        {
            if (!m_enablingViaScript)
            {
                return;
            }
            else
            {
                m_enablingViaScript = false;
            }
        }
        else
        {
            // Registration only schedules a check; the manager decides in its next LateUpdate
            // whether this popup is shown.
            if (m_startedenabled == false)
            {
                EnsureManager();
                if (m_popupManager != null)
                {
                    m_popupManager.RegisterPopup(this);
                }
            }
            else
            {
                m_startedenabled = false;
            }

            // A popup that was put on hold is closed again as soon as it is re-enabled.
            if (m_onHold)
            {
                TurnOff();
            }
        }


    }

    public void SetCurrentlyActive(bool allowed)
    {
        // Being made active clears the hold, while being made inactive leaves the hold flag
        // unchanged.
        if (allowed)
        {
            m_onHold = false;
        }
        m_CurrentlyActive = allowed;
    }

    public int GetPriority()
    {
        return m_priority;
    }

    public void SetPriority(int priority)
    {
        m_priority = priority;
    }

    public void TurnOn()
    {
        m_onHold = false;
        // GetPersistentEventCount counts only inspector-set listeners, so listeners added from
        // code do not switch to the event path.
        if (m_openAction.GetPersistentEventCount() == 0)
        {
            if (m_popupContainer != null)
            {
                m_popupContainer.SetActive(true);
            }
            gameObject.SetActive(true);
        }

        else
        {
            m_openAction.Invoke();
        }
    }

    public void AllowOn()
    {
        if (m_openAction.GetPersistentEventCount() != 0)
        {

            m_openAction.Invoke();
        }
    }

    public void TurnOff()
    {
        m_onHold = true;
        m_CurrentlyActive = false;
        // Without close listeners, only the container is hidden if one is set, otherwise the whole
        // object.
        if (m_closeAction.GetPersistentEventCount() == 0)
        {
            if (m_popupContainer != null)
            {
                m_popupContainer.SetActive(false);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
          
        }
        else
        {
            m_closeAction.Invoke();
        }
    }

    public void EndOnHold()
    {
        // Releasing the hold also unregisters the popup, so it is not shown again until it
        // registers anew.
        if(m_popupManager != null && m_onHold)
        {
            m_CurrentlyActive = false;
            m_onHold = false;
            m_popupManager.DisablePopup(this, m_onHold);
        }
    }

    void Update()
    {
        if(m_onHold && gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
    }

    public void OpenIfHighEnoughPriorityOtherwiseQueue()
    {
        OpenIfHighEnoughPriority(true);
    }

    public void OpenIfHighEnoughPriorityOtherwiseDont()
    {
        OpenIfHighEnoughPriority(false);
    }

    public bool OpenIfHighEnoughPriority(bool queueOtherwise)
    {
        EnsureManager();
        // The manager must be found by this point, otherwise this call throws.
        if (m_popupManager.WillOpenIfRegistered(this))
        {
            m_enablingViaScript = true;
            m_popupManager.RegisterPopup(this);
            
            return true;
        }

        if (queueOtherwise)
        {
            m_enablingViaScript = true;
            m_popupManager.RegisterPopup(this);
        }

        return false;
        
    }

    void EnsureManager()
    {
        if (m_popupManager == null)
        {
            m_popupManager = FindObjectOfType<PopupManager>();
        }
    }
}
