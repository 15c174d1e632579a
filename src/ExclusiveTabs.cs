using System;
using FullSerializer;
using FullInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Makes a group of buttons act as tabs: the selected tab is non-interactable and the rest are
/// interactable. Deselection events run before selection events.
/// </summary>
public class ExclusiveTabs : BaseBehavior
{
    [Serializable]
    public class ExclusiveTab
    {
        public Button m_button;
        public UnityEvent m_onSelection;
        public UnityEvent m_onDeselection;
    }

    ///////////////////
    // Serialized data
    
    [SerializeField]
    private ExclusiveTab[] m_tabs;

    private ExclusiveTab m_current = null;
    
    public void SelectTab(Button button)
    {
        // Reselecting the current tab does nothing and fires no events.
        if (m_current != null && m_current.m_button == button)
            return;

        if (m_current != null && m_current.m_button != button)
        {
            if (m_current.m_onDeselection != null)
            {
                m_current.m_onDeselection.Invoke();
            }
            m_current = null;
        }

        // A button that is not in m_tabs leaves no tab selected and makes every button
        // interactable.
        for (int buttonIndex = 0; buttonIndex < m_tabs.Length; buttonIndex++)
        {
            if (m_tabs[buttonIndex].m_button == button)
            {
                m_tabs[buttonIndex].m_button.interactable = false;
                m_current = m_tabs[buttonIndex];
                if (m_current.m_onSelection != null)
                {
                    m_current.m_onSelection.Invoke();
                }
            }
            else
            {
                m_tabs[buttonIndex].m_button.interactable = true;
            }
        }
    }

    public void HardReset(Button button)
    {
        //We do this when transitioning in and out of panels that have a revert button.
        //Without a hardreset going Into the panel would select the first tab. Current m_current to a given tab. 
        //Clicking on that first tab button would then look like its a switch, not a reselect
        //Performing a hard reset via revert or press means the tabs are never consider to be anything but default.
        m_current = null;

        // Unlike SelectTab, this fires deselection on every other tab and reselection on the given
        // one, even if it was already current.
        for (int buttonIndex = 0; buttonIndex < m_tabs.Length; buttonIndex++)
        {
            if (m_tabs[buttonIndex].m_button == button)
            {
                m_current = m_tabs[buttonIndex];
            }
            else
            {
                m_tabs[buttonIndex].m_button.interactable = true;

                if (m_tabs[buttonIndex].m_onDeselection != null)
                {
                    m_tabs[buttonIndex].m_onDeselection.Invoke();
                }
            }
        }

        if (m_current != null)
        {
            m_current.m_button.interactable = false;
            if (m_current.m_onSelection != null)
            {
                m_current.m_onSelection.Invoke();
            }
        }
    }
}
