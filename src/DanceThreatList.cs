using UnityEngine;
using System.Collections.Generic;
using FullInspector;

/// <summary>
/// A class that allows for inspector editing of dance threat data
/// </summary>
public class DanceThreatList : BaseBehavior
{
    /// <summary>
    /// Weighted threat sets for a dance.
    /// </summary>
    public List<DanceLevelThreat> m_threats;
}
