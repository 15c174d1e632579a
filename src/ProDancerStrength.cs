using System;
using UnityEngine;

/// <summary>
/// Serializable, so Unity shows and stores both ints in the Inspector.
/// </summary>
[Serializable]
public struct ProDancerStrength
{
    public int m_fullCost; //Cost to fill the entire meter
    public int m_chemistry; //Amount of strength contribution in the pair
}
