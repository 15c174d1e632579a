/*
 * Shows on m_target the sprite of the image mapped to the current trophy level, or of
 * m_defaultImage for unmapped levels, updating only when the level changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsBadgeImageHelper : FullInspector.BaseBehavior
{
    [SerializeField]
    Image m_target;

    [SerializeField]
    Image m_defaultImage;

    [SerializeField]
    Dictionary<int, Image> m_entries = new Dictionary<int, Image>();

    int m_currentBadgeLevel = -1;

    void Start()
    {
        // Applies the sprite at Start so it is correct before the first Update.
        Update();
    }

    void Update()
    {
        if (m_target != null)
        {
            int badgeLevel = LeaderboardsBadge.GetBadgeLevel();
            if (badgeLevel != m_currentBadgeLevel)
            {
                Image image = null;
                if (!m_entries.TryGetValue(badgeLevel, out image))
                {
                    image = m_defaultImage;
                }

                // The chosen image's sprite is shown on m_target.
                if (image != null)
                {
                    m_target.sprite = image.sprite;
                }
                // The level is recorded even when no image was found, so the lookup isn't retried
                // until the level changes.
                m_currentBadgeLevel = badgeLevel;
            }
        }
    }
}
