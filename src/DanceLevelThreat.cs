using UnityEngine;
using System;
using System.Collections.Generic;
using FullInspector;



/// <summary>
/// A class that allows for inspector editing of tiledata threats for use in dances
/// </summary>
[Serializable]
public class DanceLevelThreat : fiInspectorOnly, tkCustomEditor
{
    /// <summary>Contributing amount of TileData to total dance threat number</summary>
    public float m_probability = 1.0f;
    /// <summary>The tile data list</summary>
    public List<ThreatLevelSettings> m_threats;

    /// <summary>
    /// Shows the weight in a 100 pixel column with the threat list beside it.
    /// </summary>
    tkControlEditor tkCustomEditor.GetEditor()
    {
        return new tkControlEditor(
            new tk<DanceLevelThreat, tkDefaultContext>.HorizontalGroup
            {
                {100, new tk<DanceLevelThreat, tkDefaultContext>.PropertyEditor("m_probability")},
                {new tk<DanceLevelThreat, tkDefaultContext>.PropertyEditor("m_threats")},
            });
    }
}
