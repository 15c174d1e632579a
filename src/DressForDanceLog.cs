using System.Collections.Generic;
using FullSerializer;

using UnityEngine;
using Zenject;

/// <summary>
/// Keeps two histories of worn outfits per dance type in PlayerPrefs: recommendations, holding 2
/// entries, and the last worn, holding 1. Each list is oldest first and bumps a change counter on
/// every save.
/// </summary>
public class DressForDanceLog : MonoBehaviour
{
    [System.Serializable]
    public class LoggedOutfit
    {
        public string m_dressName;
    };

    [System.Serializable]
    public class DressesForDance
    {
        public DanceScript.DanceType m_danceType;
        /// <summary>
        /// Oldest is first
        /// </summary>
        public List<LoggedOutfit> m_outfits;
    };

    [System.Serializable]
    public class DressesForDanceData
    {
        public int m_changeCounter;
        public List<DressesForDance> m_dances;
    };

    [System.Serializable]
    public class DressesForDanceList
    {
        public string m_prefsName;
        public int m_historySize;
        public DressesForDanceData m_data;
    };

    public DressesForDanceList GerardRecommendsList { get; private set; }
    public DressesForDanceList LastWornList { get; private set; }

    /// <summary>
    /// Returned by IsRecentDress when the dress is not logged for that dance.
    /// </summary>
    public const int NotPresent = -1;
    
    private DressesForDance GetDressesForDance(DressesForDanceList dressesForDanceList, DanceScript.DanceType danceType)
    {
        for (int danceIndex = 0; danceIndex < dressesForDanceList.m_data.m_dances.Count; ++danceIndex)
        {
            if (dressesForDanceList.m_data.m_dances[danceIndex].m_danceType == danceType)
            {
                return dressesForDanceList.m_data.m_dances[danceIndex];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the dress's position in the history, where 0 is the oldest, or NotPresent.
    /// </summary>
    public int IsRecentDress(DressesForDanceList dressesForDanceList, DanceScript.DanceType danceType, string id)
    {
        EnsureDressesForDanceExists(dressesForDanceList);

        DressesForDance dressesForDance = GetDressesForDance(dressesForDanceList, danceType);

        if (dressesForDance == null)
        {
            return NotPresent;
        }

        for (int loggedDressIndex = 0; loggedDressIndex < dressesForDance.m_outfits.Count; ++loggedDressIndex)
        {
            if (id == dressesForDance.m_outfits[loggedDressIndex].m_dressName)
            {
                return loggedDressIndex;
            }
        }

        return NotPresent;
    }

    /// <summary>
    /// Index 0 is the oldest entry, so this returns the oldest logged dress, which is the only one
    /// when the history size is 1.
    /// </summary>
    public string GetRecentDress(DressesForDanceList dressesForDanceList, DanceScript.DanceType danceType)
    {
        EnsureDressesForDanceExists(dressesForDanceList);

        DressesForDance dressesForDance = GetDressesForDance(dressesForDanceList, danceType);

        if (dressesForDance == null)
        {
            return null;
        }

        if (dressesForDance.m_outfits.Count == 0)
        {
            return null;
        }

        return dressesForDance.m_outfits[0].m_dressName;
    }

    /// <summary>
    /// Moves the dress to the newest end, dropping the oldest entry once the history goes over
    /// m_historySize. For example, with size 2, [A,B] plus C gives [B,C], and [A,B] plus A gives
    /// [B,A].
    /// </summary>
    public void LogRecentDress(DressesForDanceList dressesForDanceList, DanceScript.DanceType danceType, string id)
    {
        EnsureDressesForDanceExists(dressesForDanceList);
        //o There must be no more than H dresses with a given Dance recorded in the system at any one time,
        //  where H is the history size of the list.

        int index = IsRecentDress(dressesForDanceList, danceType, id);

        bool needsalter = false;
        bool needsRecord;
        LoggedOutfit newDress = null;
        DressesForDance dressesForDance = GetDressesForDance(dressesForDanceList, danceType);

        if (index != NotPresent)
        {
            // Already the newest entry, so nothing changes and nothing is saved.
            if (index == dressesForDance.m_outfits.Count - 1)
            {
                //already present in the recent buffer, nothing to record.
                needsRecord = false;
            }
            else
            {
                //Present in the buffer, but not at the end. Remove so it can be pushed to the end of the buffer.
                newDress = dressesForDance.m_outfits[index];
                // Removing first and then adding again reorders the history without creating a
                // duplicate.
                dressesForDance.m_outfits.RemoveAt(index);
                needsRecord = true;
                needsalter = true;
            }

        }
        else
        {
            needsRecord = true;
            needsalter = false;
        }

        if (needsRecord)
        {
            //  o If there are already H dresses danced with by a given Dance in the list then
            //      Drop out the oldest danced dress of that Dance, 
            //      Record this new dance as the most recently danced dress for that Dance.
            if (dressesForDance == null)
            {
                dressesForDance = new DressesForDance();
                dressesForDance.m_danceType = danceType;
                dressesForDance.m_outfits = new List<LoggedOutfit>();
                dressesForDanceList.m_data.m_dances.Add(dressesForDance);
            }
            if (newDress == null)
            {
                newDress = new LoggedOutfit();
                newDress.m_dressName = id;
            }

            dressesForDance.m_outfits.Add(newDress);
            // One add can exceed the size by only one, so a single removal is enough; a history
            // size of 0 keeps nothing.
            if (dressesForDance.m_outfits.Count > dressesForDanceList.m_historySize)
            {
                dressesForDance.m_outfits.RemoveAt(0);
            }

            needsalter = true;
        }

        if (needsalter)
        {
            // Lets readers notice a change by comparing GetChangeCounter values.
            dressesForDanceList.m_data.m_changeCounter++;
            LocalSaveDressesForDance(dressesForDanceList);
        }
    }

    public int GetChangeCounter(DressesForDanceList dressesForDanceList)
    {
        return dressesForDanceList.m_data.m_changeCounter;
    }

    /// <summary>
    /// The lists exist only after Start, so calls made before then see null properties.
    /// </summary>
    void Start()
    {
        GerardRecommendsList = new DressesForDanceList();
        GerardRecommendsList.m_prefsName = "RecommendDresses";
        GerardRecommendsList.m_historySize = 2;
        LocalLoadDressesForDance(GerardRecommendsList);
        LastWornList = new DressesForDanceList();
        LastWornList.m_prefsName = "LastWornDresses";
        LastWornList.m_historySize = 1;
        LocalLoadDressesForDance(LastWornList);
    }

    private void LocalLoadDressesForDance(DressesForDanceList dressesForDanceList)
    {
        string serialisedDressesForDance = PlayerPrefs.GetString(dressesForDanceList.m_prefsName);

        if (!string.IsNullOrEmpty(serialisedDressesForDance))
        {
            dressesForDanceList.m_data = JsonUtility.FromJson<DressesForDanceData>(serialisedDressesForDance);
        }

        EnsureDressesForDanceExists(dressesForDanceList);
        int count = dressesForDanceList.m_data.m_dances.Count;
        // When the first two saved dances are both Quickstep (0, what a blank entry reads as), the
        // stored data is treated as bad: every dance after the first is dropped and saved again.
        if (count >= 2)
        {
            if (dressesForDanceList.m_data.m_dances[0].m_danceType == DanceScript.DanceType.Quickstep && dressesForDanceList.m_data.m_dances[1].m_danceType == DanceScript.DanceType.Quickstep)
            {
                //Keeps only the first entry.
                dressesForDanceList.m_data.m_dances.RemoveRange(1, count - 1);
                LocalSaveDressesForDance(dressesForDanceList);
            }
        }
    }

    private void LocalSaveDressesForDance(DressesForDanceList dressesForDanceList)
    {
        string serialisedDressesForDance = JsonUtility.ToJson(dressesForDanceList.m_data);

        PlayerPrefs.SetString(dressesForDanceList.m_prefsName, serialisedDressesForDance);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Ensures the data and dance list are never null, whether nothing was saved or the JSON lacked
    /// them.
    /// </summary>
    private void EnsureDressesForDanceExists(DressesForDanceList dressesForDanceList)
    {
        if (dressesForDanceList.m_data == null)
        {
            dressesForDanceList.m_data = new DressesForDanceData();
        }
        if (dressesForDanceList.m_data.m_dances == null)
        {
            dressesForDanceList.m_data.m_dances = new List<DressesForDance>();
        }
    }
}
