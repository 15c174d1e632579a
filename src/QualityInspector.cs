/*
 * Records combinations of target frame rate, quality level and cloth quality seen during
 * calibration, and ends calibration once one combination keeps repeating. CollectHistorySetting
 * builds an entry from the current settings, then either raises a matching entry's count or adds a
 * new one. When a matching entry already has a count of 3 or more, it calls MakeConclusion
 * instead. MakeConclusion disables the QualityManager's FPS counter, saves TestingMode as 2 and
 * reports to the server, so the QualityManager found in Start must exist by then.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Handles the setting of quality based on device
/// Runs the quality checking
/// </summary>
public class QualityInspector : MonoBehaviour
{
    public class QualityHistory
    {
        public int targetFrame;           
        public int currentQuality;        
        public int currentClothQuality;   
        public int settingCount;

        public QualityHistory(int fps, int Quality, int ClothQuality)
        {
            targetFrame = fps;                
            currentQuality = Quality;        
            currentClothQuality = ClothQuality;
            // A new entry starts at 1 because creating it counts as the first sighting.
            settingCount = 1;
        }

        /// <summary>
        /// Matches on the three settings only; settingCount is ignored, and null never matches.
        /// </summary>
        public bool CompareTo(QualityHistory other)
        {
            if (other == null)
                return false;

            if ((other.targetFrame == this.targetFrame)
            && (other.currentQuality == this.currentQuality)
            && (other.currentClothQuality == this.currentClothQuality))
                return true;
            else
                return false;
        }
    }


    /// <summary>
    /// Testing Mode references
    /// </summary>
    public QualityManager m_QualityManager;

    [Zenject.Inject]
    private PlayerProfile m_playerProfile;

    private float lowestFPS;
    private float currentTargetFramerate;

    /// <summary>
    /// For debug printing
    /// </summary>
    public bool TestingDebug1 = false;

    public List<QualityHistory> m_qualityHistoryList = new List<QualityHistory>();

    // Use this for initialization
    void Start()
    {
        //Get Reference
        m_QualityManager = FindObjectOfType<QualityManager>();

        Dictionary<QualityHistory, int> qualityHistoryList = new Dictionary<QualityHistory, int>();

        TestingDebug1 = true;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void CheckingFPS()
    {
    }

    public void CollectHistorySetting()
    {
        QualityHistory temp = new QualityHistory((int)Application.targetFrameRate, PlayerPrefs.GetInt("QualityLevel"), PlayerPrefs.GetInt("WorkingClothSimQuality"));
        bool exists = false;
        // Example: the same settings collected four times give counts 1, 2 and 3, then the fourth
        // call finds 3 and concludes; any later call concludes again because the count stays at 3.
        foreach (QualityHistory qh in m_qualityHistoryList) // check if combination already exists
        {
            if (qh.CompareTo(temp))
            {
                if (qh.settingCount >= 3)
                {
                    MakeConclusion();
                }
                else
                {
                    qh.settingCount++;
                }
                exists = true;
            }
        }
        if (!exists) // if not add new item
        {
            m_qualityHistoryList.Add(temp);
        }
    }

    public void MakeConclusion()
    {
        StopCalculateFPS();
        // Value 2 is what QualityManager and the status displays read as calibration done.
        PlayerPrefs.SetInt("TestingMode", 2);
        PlayerPrefs.Save();
        m_QualityManager.ReportToServer();
    }

    public void ClothAtHighest()
    {
        TestingDebug1 = false;
    }

    public void ClothAtlowest()
    {
        TestingDebug1 = true;
    }

    public void IncreaseQuality()
    {

    }

    public void DecreaseQuality()
    {

    }


    private void SetQuality(int qualityLevel)
    {

    }

    private void StopCalculateFPS()
    {
        // Needs m_QualityManager and its m_FramePerSecond assigned.
        m_QualityManager.m_FramePerSecond.enabled = false;
    }

    public void StartCalculateFPS()
    {
        m_QualityManager.m_FramePerSecond.enabled = true;
    }

    void OnSceneTransitionOut()
    {

    }
}
