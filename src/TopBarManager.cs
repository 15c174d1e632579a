/*
 * Keeps top-bar panels exclusive: MakeMeActive picks a named item as active, then each other
 * item's close event is invoked. An item is closed when it has no checker object or its checker is
 * active in the hierarchy. With no active item, all such items close.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TopBarManager : BaseBehavior
{
    [System.Serializable]
    public class TopBarItem
    {
        public UnityEvent m_closeEvent;
        public GameObject m_checker;
        public string m_name;
    }
    [SerializeField]
    private TopBarItem[] m_topBarItems;
    
    [SerializeField]
    private TopBarItem m_active;
    [SerializeField]
    private GameObject blocker;

    public void MakeMeActive(string name)
    {
        Debug.Log("Making Top Bar Active " + name);
        
        bool found = false;
        // The loop does not stop at a match, so if names repeat, the last matching item becomes
        // active.
        foreach(TopBarItem b in m_topBarItems)
        {
            if (b.m_name == name)
            {
                m_active = b;
                found = true;
            }
        }

        // An unknown name clears the active item, so CloseDownActiveThings then closes every open
        // item.
        if (!found)
        {
            Debug.Log("TOP BAR NAME NOT FOUND");
            m_active = null;
        }

        CloseDownActiveThings();
    }

    public void CloseDownActiveThings()
    {
        if (m_active == null)
        {
            foreach (TopBarItem b in m_topBarItems)
            {
                if (b.m_checker == null)
                {
                    b.m_closeEvent.Invoke();
                }   
                else if (b.m_checker.activeInHierarchy)
                {
                    b.m_closeEvent.Invoke();
                }
            }
        }
        else
        {
            foreach (TopBarItem b in m_topBarItems)
            {
                if (b.m_checker == null)
                {
                    // Items are compared by name, so any item sharing the active item's name is
                    // also left open.
                    if (b.m_name != m_active.m_name)
                    {
                        b.m_closeEvent.Invoke();
                    }
                }
                else if (b.m_checker.activeInHierarchy)
                {
                    if (b.m_name != m_active.m_name)
                    {
                        b.m_closeEvent.Invoke();
                    }
                }
            }
        }
    }
}
