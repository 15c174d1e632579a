/*
 * Asset, created from the Offer menu, listing the dance shop entries: for each dance type it holds
 * reward card and dress ids, the dress sprite, a purchase id, a new-dance end date, a fame-map
 * unlock flag and a fallback sort order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DanceShopSettings", menuName = "Offer/DanceShopSettings", order = 2)]
public class DanceShopSettings : ScriptableObject
{
    public int m_newDanceDuration;
    public List<DanceSetting> Elements;

    [Serializable]
    public class DanceSetting
    {
        public DanceScript.DanceType DanceType;
        public string RewardCardId;
        public string RewardDressId;
        public Sprite RewardDressSprite;
        public string IapId;

        public long NewDanceEndDate;

        public bool UnlockableOnFameMap;
        [Tooltip("The last priority check if all other fail")]
        public int LastSortingOrder;
    }
}
