/*
 * Computes a gem bucket size from the level that the FanLevelManager singleton reports for a dance
 * type.
 */
using System;
using System.Collections.Generic;
using FullInspector;

using UnityEngine;
using BRIBERO;

using Zenject;

public class GemBucketScaling : BaseBehavior
{ 
    [Serializable]
    public class ScalingInfo
    {
        public int m_initialBucketSize = 15;
    }

    [Serializable]
    public class Levels
    {
        public ScalingInfo[] m_scalingInfo;
    }
    
    [Inject] private PlayerInventory m_playerInventory = null;

    [SerializeField]
    private ScalingInfo m_fallback = null;
    
    [SerializeField]
    private Dictionary<GameManager.CoreLoopObjectiveType, Levels> m_basicLevels;

    [SerializeField]
    private Dictionary<DanceScript.MoveType, Levels> m_danceSpecificLevels;
    
    public int GetScalingInfoForMove(DanceScript.DanceType danceType)
    {
        int level = Singleton<FanLevelManager>.Instance.GetDanceLevel(danceType);

        // Levels of 1 or below, including zero and negatives, get a fixed size of 9.
        if( level <= 1)
        {
            return 9;
        }

        // The size grows by one every two levels and is capped at 23. Level 5 gives floor(12.5) =
        // 12, level 26 gives 23, and level 40 gives 30, which is capped to 23.
        int bucketSize = Mathf.FloorToInt(10 + (float)level * 0.5f);

        bucketSize = Mathf.Min(bucketSize, 23);
        return bucketSize;
    }
}
