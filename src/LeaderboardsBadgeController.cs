using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

/// <summary>
/// Shows the display elements for one trophy level and hides the rest. Entry N of
/// m_badgeLevelDisplayElements is shown for level N. Levels at or past the list's count reuse the
/// last entry and turn on the numeric counter. lastBadgeLevel remembers what is on screen, so
/// repeat calls with the same level do nothing.
/// </summary>
public class LeaderboardsBadgeController : MonoBehaviour
{
    [SerializeField]
    List<BadgeLevelDisplay> m_badgeLevelDisplayElements;

    [SerializeField]
    Text m_textCounter;

    [SerializeField]
    GameObject m_textRoot;

    int lastBadgeLevel = -1;

    public void DisplayBadgeLevelElements(int newBadgeLevel, bool firstTime)
    {
        if (newBadgeLevel != lastBadgeLevel)
        {
            // lastBadgeLevel is -1 before the first call and after OnDisable, and then every other
            // entry is hidden. Otherwise only the entry shown last is hidden.
            bool firstSpawn = lastBadgeLevel < 0;

            int maxIndex = m_badgeLevelDisplayElements.Count;
            int lastIndex = lastBadgeLevel;
            // Clamps the previous level to the last entry, matching the clamp applied when it was
            // shown.
            if (lastIndex >= maxIndex)
            {
                lastIndex = maxIndex - 1;
            }

            lastBadgeLevel = newBadgeLevel;

            if (m_textCounter != null)
            {
                m_textCounter.text = newBadgeLevel.ToString();
            }

            // For example, with 5 entries, level 7 shows entry 4 and the counter "7". It also
            // suppresses OnFirstTime, since that entry was reached earlier.
            if (newBadgeLevel >= maxIndex)
            {
                if (m_textRoot != null)
                {
                    m_textRoot.SetActive(true);
                }
                newBadgeLevel = maxIndex - 1;
                firstTime = false;
            }
            else if (m_textRoot != null)
            {
                m_textRoot.SetActive(false);
            }

            if (firstSpawn == true)
            {
                // The entry about to be shown is skipped here and turned on below.
                for (int index = 0; index < maxIndex; index++)
                {
                    if (index == newBadgeLevel)
                    {
                        continue;
                    }

                    BadgeLevelDisplay element = m_badgeLevelDisplayElements[index];
                    if (element != null && element.Elements != null)
                    {
                        for (int i = element.Elements.Count, j = 0; j < i; j++)
                        {
                            element.Elements[j].SetActive(false);
                        }
                    }
                }
            }
            else
            {
                BadgeLevelDisplay lastElement = m_badgeLevelDisplayElements[lastIndex];
                if (lastElement != null && lastElement.Elements != null)
                {
                    for (int i = lastElement.Elements.Count, j = 0; j < i; j++)
                    {
                        lastElement.Elements[j].SetActive(false);
                    }
                }
            }

            // A negative level shows nothing.
            if (newBadgeLevel >= 0 && newBadgeLevel < maxIndex)
            {
                BadgeLevelDisplay element = m_badgeLevelDisplayElements[newBadgeLevel];
                if (element != null && element.Elements != null)
                {
                    for (int i = element.Elements.Count, j = 0; j < i; j++)
                    {
                        element.Elements[j].SetActive(true);
                    }

                    // OnFirstTime fires only when the caller says so and the level is within the
                    // list.
                    if (firstTime == true && element.OnFirstTime != null)
                    {
                        element.OnFirstTime.Invoke();
                    }
                }
            }
        }
    }

    void OnDisable()
    {
        // Resets the cache so the next call re-hides all entries as a first spawn.
        lastBadgeLevel = -1;
    }

    [System.Serializable]
    public class BadgeLevelDisplay
    {
        public List<GameObject> Elements;
        public UnityEngine.Events.UnityEvent OnFirstTime;
    }
}
