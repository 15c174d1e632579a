/*
 * Maps each challenge to an inspector-assigned GameObject, returning null for challenges without
 * an entry.
 */
using System;
using BRIBERO;
using UnityEngine;
using Object = UnityEngine.Object;
using FullInspector;
using UnityEngine.Assertions;

public class DailyChallengeImages : BaseBehavior
{
    [SerializeField]
    XDictionary<DailyChallengeEntries.Challenge, GameObject> m_images;

    public GameObject GetImage(DailyChallengeEntries.Challenge challenge)
    {
        if (m_images.ContainsKey(challenge))
        {
            return m_images[challenge];
        }

        return null;
    }
}
