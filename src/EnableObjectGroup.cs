/*
 * Turns a scene into an FTUE layout by forcing a chosen set of objects on and the rest of a linked
 * object list off, and later undoing it. Objects with an EnableOverride get a Ftue-priority
 * override. Plain objects are switched directly, and their prior activeSelf is recorded in a
 * dictionary so ReleaseObjects can restore it. SetupObjects must run before ReleaseObjects for
 * those restores to happen. A static queue collects EnableOverride components whose active state
 * changed from outside, and each instance's LateUpdate re-applies and empties that queue.
 */
using FullInspector;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EnableObjectGroup : BaseBehavior
{
    /// <summary>
    /// Shared by all instances and filled by EnableOverride.OnEnable and OnDisable. The first
    /// instance to run LateUpdate in a frame drains it, and nothing drains it while no instance is
    /// active.
    /// </summary>
    static public List<EnableOverride> m_deferredEnablements = new List<EnableOverride>();
    public GameObjectList m_objectList;

    public List<GameObject> m_objectsToEnable;

    public UnityEvent m_eventsOnSetup ;

    /// <summary>
    /// Created lazily on first use. It holds the activeSelf values from before setup for objects
    /// without an EnableOverride.
    /// </summary>
    private Dictionary<GameObject, bool> m_nonOverriddenEnables;

    public void SetupObjects()
    {
        // Records state before the final loop activates these objects. m_objectsToEnable itself
        // must be non-null. Only objects that are also in m_objectList are restored on release.
        for(int i = 0; i < m_objectsToEnable.Count; i++)
        {
            GameObject go = m_objectsToEnable[i];
            if(go != null)
            {
                EnableOverride enableOverride = (go != null) ? go.GetComponent<EnableOverride>() : null;
                if(enableOverride == null)
                {
                    if (m_nonOverriddenEnables == null)
                    {
                        m_nonOverriddenEnables = new Dictionary<GameObject, bool>();
                    }

                    m_nonOverriddenEnables[go] = go.activeSelf;
                }
            }
        }

        if(m_objectList != null)
        {
            for (int i = 0; i < m_objectList.m_gameObjects.Count; i++)
            {
                GameObject go = m_objectList.m_gameObjects[i];
                // Objects that are also in the enable list are skipped here, so they are never
                // forced off before being forced on.
                if (!m_objectsToEnable.Contains(go))
                {
                    EnableOverride enableOverride = (go != null) ? go.GetComponent<EnableOverride>() : null;
                    if(enableOverride != null)
                    {
                        enableOverride.SetEnableOverride(EnableOverride.EnablementPriority.Ftue, false);
                    }
                    else if (go != null)
                    {
                        if (m_nonOverriddenEnables == null)
                        {
                            m_nonOverriddenEnables = new Dictionary<GameObject, bool>();
                        }
                        m_nonOverriddenEnables[go] = go.activeSelf;
                        go.SetActive(false);
                    }
                }
            }
        }

        for(int i = 0; i < m_objectsToEnable.Count; i++)
        {
            GameObject go = m_objectsToEnable[i];

            EnableOverride enableOverride = (go != null) ? go.GetComponent<EnableOverride>() : null;
            if(enableOverride != null)
            {
                enableOverride.SetEnableOverride(EnableOverride.EnablementPriority.Ftue, true);
            }
            else if (go != null)
            {
                go.SetActive(true);
            }
        }

        if(m_eventsOnSetup != null)
        {
            m_eventsOnSetup.Invoke();
        }
    }

    public void OnSceneTransitionIn()
    {
        if (m_objectList != null)
        {
            for (int i = 0; i < m_objectList.m_gameObjects.Count; i++)
            {
                GameObject go = m_objectList.m_gameObjects[i];
                // Only inactive objects are notified, so an active object's override is not marked
                // as transitioned in by this call.
                if (go != null && !go.activeSelf)
                {
                    EnableOverride enableOverride = go.GetComponent<EnableOverride>();
                    if (enableOverride != null)
                    {
                        enableOverride.OnSceneTransitionIn();
                    }
                }
            }
        }
    }

    public void ReleaseObjects()
    {
        if(m_objectList != null)
        {
            for(int i = 0; i < m_objectList.m_gameObjects.Count; i++)
            {
                GameObject go = m_objectList.m_gameObjects[i];
                EnableOverride enableOverride = (go != null) ? go.GetComponent<EnableOverride>() : null;

                if(enableOverride != null)
                {
                    // Removing the Ftue entry lets Streaming or Scripted entries, or
                    // m_defaultEnabled, decide the state again.
                    enableOverride.ClearEnableOverride(EnableOverride.EnablementPriority.Ftue);
                }
                else if (go != null && m_nonOverriddenEnables != null && m_nonOverriddenEnables.ContainsKey(go))
                {
                    bool origEnables = m_nonOverriddenEnables[go];
                    go.SetActive(origEnables); //If the object changed this would break things.
                }
            }
        }

        if(m_nonOverriddenEnables != null)
        {
            // Cleared after restoring, so a second release without a new setup restores no plain
            // objects.
            m_nonOverriddenEnables.Clear();
        }
    }

    public static void AddDeferredEnablement(EnableOverride enableOverride)
    {
        m_deferredEnablements.Add(enableOverride);
    }

    void LateUpdate()
    {
        if (m_deferredEnablements.Count > 0)
        {
            for (int i = 0; i < m_deferredEnablements.Count; i++)
            {
                // A destroyed component compares equal to null in Unity and is skipped. Changes
                // caused by EnableBasedOnEnablements itself are not queued again while this loop
                // runs.
                if (m_deferredEnablements[i] != null)
                {
                    m_deferredEnablements[i].EnableBasedOnEnablements();
                }
            }

            m_deferredEnablements.Clear();
        }
    }
}
