using System.Collections.Generic;
using UnityEngine;

public class EnableOverride : MonoBehaviour
{
    /// <summary>
    /// The order sets priority: higher values win. Noof is the count and is never stored.
    /// </summary>
    public enum EnablementPriority
    {
        Scripted,
        Ftue,
        Streaming,
        Noof
    }

    /// <summary>
    /// Set around its own SetActive calls so that the resulting OnEnable or OnDisable does not
    /// queue itself again.
    /// </summary>
    private bool m_changeIsByThis;
    private bool m_transitionedIn;

    private Dictionary<EnablementPriority, bool> m_enablements = new Dictionary<EnablementPriority, bool>();
    public bool m_defaultEnabled = true;

    /// <summary>
    /// Scans from the highest priority down. Example: with Scripted false and Ftue true set, the
    /// result is true. With nothing set it returns m_defaultEnabled.
    /// </summary>
    private bool DetermineEnablement()
    {
        for (int i = (int)(EnablementPriority.Noof - 1); i >= 0; i--)
        {
            EnablementPriority enablement = (EnablementPriority)i;
            if (m_enablements.ContainsKey(enablement))
            {
                return m_enablements[enablement];
            }
        }

        return m_defaultEnabled;
    }

    public void EnableBasedOnEnablements()
    {
        // Before the scene transition, overrides are only recorded. OnSceneTransitionIn applies
        // them later.
        if (!m_transitionedIn)
        {
            return;
        }

        bool enablement = DetermineEnablement();

        if (gameObject.activeSelf != enablement)
        {
            m_changeIsByThis = true;
            gameObject.SetActive(enablement);
            m_changeIsByThis = false;
        }
    }

    public void SetEnableOverride(EnablementPriority priority, bool enabled)
    {
        m_enablements[priority] = enabled;
        EnableBasedOnEnablements();
    }

    public void ClearEnableOverride(EnablementPriority priority)
    {
        bool hasEnabledOverride = m_enablements.ContainsKey(priority);

        if (hasEnabledOverride)
        {
            m_enablements.Remove(priority);
            EnableBasedOnEnablements();
        }
    }

    public void SetFtueEnableOverride(bool enabled)
    {
        SetEnableOverride(EnablementPriority.Ftue, enabled);
    }

    public void ClearFtueEnableOverride()
    {
        ClearEnableOverride(EnablementPriority.Ftue);
    }

    public void OnSceneTransitionIn()
    {
        m_transitionedIn = true;
        EnableBasedOnEnablements();
    }

    /// <summary>
    /// Any outside activation change is reverted in LateUpdate to the state the overrides decide.
    /// </summary>
    public void OnEnable()
    {
        //We pull all of our enables to a later frame.. this allows a clean setting change without having to
        //loop through all the enablements then going through them a sorting by priority. We can just check the last
        //enablement in the priority.
        if (m_transitionedIn && !m_changeIsByThis && m_enablements.Count > 0)
        {
            EnableObjectGroup.AddDeferredEnablement(this);
        }
    }

    public void OnDisable()
    {
        //We pull all of our enables to a later frame.. this allows a clean setting change without having to
        //loop through all the enablements then going through them a sorting by priority. We can just check the last
        //enablement in the priority.
        if (m_transitionedIn && !m_changeIsByThis && m_enablements.Count > 0)
        {
            EnableObjectGroup.AddDeferredEnablement(this);
        }
    }
}
