/*
 * Shows or hides target objects by the current trophy level. Each entry is either on at exactly
 * its level and off otherwise, or the reverse; Start applies every entry, and Update only touches
 * targets whose state changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardsBadgeActiveHelper : FullInspector.BaseBehavior
{
    [SerializeField]
    List<Entry> m_entries = new List<Entry>();

    void Start()
    {
        int badgeLevel = LeaderboardsBadge.GetBadgeLevel();
        foreach (Entry entry in m_entries)
        {
            // Forced on Start, so each target matches the level even if its scene state disagreed
            // with the cached flag.
            entry.Set(true, badgeLevel);
        }
    }

    void Update()
    {
        int badgeLevel = LeaderboardsBadge.GetBadgeLevel();
        foreach(Entry entry in m_entries)
        {
            entry.Set(false, badgeLevel);
        }
    }

    [System.Serializable]
    public class Entry
    {
        [SerializeField]
        GameObject m_target;

        [SerializeField]
        bool m_active;

        [SerializeField]
        int m_badgeLevel;

        bool m_currentActive;

        public void Set(bool force, int badgeLevel)
        {
            if (m_target != null)
            {
                // For example, with m_badgeLevel 3 and m_active true, the target is shown only at
                // level 3. With m_active false it is hidden only at level 3.
                bool active = (badgeLevel != m_badgeLevel) ? !m_active : m_active;

                // SetActive is skipped unless forced or the wanted state changed since the last
                // call.
                if (force || m_currentActive != active)
                {
                    m_target.SetActive(active);
                }

                m_currentActive = active;
            }
        }
    }
}
