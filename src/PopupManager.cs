/*
 * Keeps the registered PopupHandlers and shows only the highest-priority one. Registering and
 * disabling only flag a check, which runs in LateUpdate. The check drops null entries, turns off
 * and holds every other popup, and turns on the winner or, if it is already active, lets it open
 * through AllowOn. When no popup remains, one pending listener from RegisterOnNoPopup is invoked
 * and cleared. LateUpdate also reactivates the current popup whenever its object has been
 * deactivated.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : FullInspector.BaseBehavior
{
    /// <summary>
    /// Set in Awake; if there are several managers, the last one to wake is the one stored.
    /// </summary>
    public static PopupManager Instance;
    public PopupHandler m_CurrentlyActive;
    private bool m_Checking = false;

    private bool m_checkRequired = false;
    private Action m_onNoPopupEvent;

    [SerializeField]
    private List<PopupHandler> m_popupList = new List<PopupHandler>();

    public void RegisterPopup(PopupHandler newpopup)
    {
        bool alreadyContains = false;
        // A duplicate registration adds nothing but still schedules a check.
        foreach (PopupHandler p in m_popupList)
        {
            if (p == newpopup)
            {
                alreadyContains = true;
            }
        }

        if (!alreadyContains)
        {
            m_popupList.Add(newpopup);
        }

        m_checkRequired = true;
    }

    public bool WillOpenIfRegistered(PopupHandler toTest)
    {
        if(m_CurrentlyActive == null)
        {
            return true;
        }

        // Ties go to the popup already showing, so a newcomer opens only with strictly greater
        // priority.
        if (m_CurrentlyActive.GetPriority() < toTest.GetPriority())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool RegisterPopupIfWillOpen(PopupHandler toTest)
    {
        if (WillOpenIfRegistered(toTest))
        {
            RegisterPopup(toTest);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void DisablePopup(PopupHandler toremove, bool onHold)
    {
        bool contains = false;
        foreach (PopupHandler p in m_popupList)
        {
            if (toremove == p)
            {
                contains = true;
            }
        }

        // Held popups stay listed. Removing the current popup clears it, so the next check picks a
        // new winner.
        if (contains && !onHold)
        {
            m_popupList.Remove(toremove);
            if (toremove == m_CurrentlyActive)
                m_CurrentlyActive = null;

            m_checkRequired = true;
        }
    }

    public bool RegisterOnNoPopup(Action listener)
    {
        bool success = false;

        // With no popups the listener runs at once. Otherwise only one listener can wait, and a
        // second call returns false while the first is pending.
        if(m_popupList.Count == 0)
        {
            listener();
            success = true;
        }
        else 
        {
            if(m_onNoPopupEvent == null)
            {
                m_onNoPopupEvent = listener;
                success = true;
            }            
        }

        return success;
    }

    private void CheckActivePopups()
    {
        m_Checking = true;

        PopupHandler old = m_CurrentlyActive;
        // highest starts at the current popup, so it keeps its place unless another popup has
        // strictly greater priority.
        PopupHandler highest = m_CurrentlyActive;

        // Remove null popups
        for (int i = m_popupList.Count - 1; i >= 0; --i)
        {
            // The backward scan lets RemoveAt run without skipping entries, and Unity's == null
            // also matches destroyed handlers.
            if (m_popupList[i] == null)
            {
                m_popupList.RemoveAt(i);
            }
        }

        // check for the highest priority popup
        foreach (PopupHandler p in m_popupList)
        {
            // With current A at 5 and a list of A, B at 3 and C at 7, B is turned off, then C
            // beats A, so A is turned off and C becomes current. Popups that tie with the current
            // one are turned off.
            if (highest != null)
            {
                if (p.GetPriority() > highest.GetPriority())
                {
                    highest.SetCurrentlyActive(false);
                    highest.TurnOff();
                    highest = p;
                }
                else if (p != m_CurrentlyActive)
                {
                    p.SetCurrentlyActive(false);
                    p.TurnOff();
                }
            }
            else
            {
                highest = p;
            }
            m_CurrentlyActive = highest;
        }

        // Start / Continue highest popup if there is one
        if (m_CurrentlyActive != null)
        {
            // An inactive winner is turned on. An active winner that is newly chosen only gets
            // AllowOn, which fires its open event if it has listeners.
            if (!m_CurrentlyActive.gameObject.activeInHierarchy)
            {
                m_CurrentlyActive.SetCurrentlyActive(true);

                m_CurrentlyActive.TurnOn();
            }
            else if (old != m_CurrentlyActive)
            {
                m_CurrentlyActive.AllowOn();
            }
        }
        else
        {
            if(m_onNoPopupEvent != null)
            {
                m_onNoPopupEvent();
                m_onNoPopupEvent = null;
            }
            
        }

        m_Checking = false;
    }

    void Awake()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        if (m_checkRequired)
        {
            m_checkRequired = false;
            CheckActivePopups();
        }

        // Force the current popup back on if its not active in hierarchy
        if (m_CurrentlyActive != null)
        {
            // Keeps the chosen popup visible even if something else deactivated it between checks.
            if (!m_CurrentlyActive.gameObject.activeInHierarchy)
            {
                m_CurrentlyActive.SetCurrentlyActive(true);
                m_CurrentlyActive.TurnOn();
            }
        }
    }

    public bool AnyPopupsActive()
    {
        return (m_CurrentlyActive != null);
    }

    public PopupHandler GetCurrentlyActive()
    {
        return m_CurrentlyActive;
    }

    public int GetPopupsCount()
    {
        return m_popupList.Count;
    }
}
