using UnityEngine;
using System;
using FullInspector;

/// <summary>
/// Class used for the list of DanceOrderList. Holds data and weightings for potential dances and finishing countdowns
/// </summary>
[Serializable]
public class DanceLevelProperties : fiInspectorOnly, tkCustomEditor
{
    /// <summary>Contributing amount of DanceThreatList to total dance threat chance</summary>
    public float m_probability = 1.0f;
    /// <summary>This path doesn't have any of the lower level threats in. Means it's okay for the first loop of an experience to be easier</summary>
    public bool m_easy;
    /// <summary>
    /// Edited in the custom inspector row alongside the other fields.
    /// </summary>
    public bool m_threatsInTraining;
    /// <summary>Regular expression allowed pattern for moves</summary>
    public string m_dancePattern = "A-A-A";
    /// <summary>Randomize moves and threats on the dance level list every checkpoint</summary>
    public bool m_shuffle = true;
    /// <summary>Amount of minimum moves to reach. Note the actual number returned can be greater</summary>
    public int m_moves = 10;
    /// <summary>
    /// Move counts for rehearsal and live show, next to m_moves.
    /// </summary>
    public int m_movesDR = 15;
    public int m_movesLS = 15;
    public int m_gridWidth = 8;
    public int m_gridHeight = 8;

    /// <summary>
    /// Lays every field out on one horizontal row; each width is in pixels, with 10 pixel spacers
    /// between fields. A new field must be added here or it will not show in this editor.
    /// </summary>
    tkControlEditor tkCustomEditor.GetEditor()
    {
        return new tkControlEditor(
            new tk<DanceLevelProperties, tkDefaultContext>.HorizontalGroup
            {
                {100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_probability")},
                {10},
                {200, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_dancePattern")},
                {10},
                {80, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_shuffle")},
                {10},
                {80, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_easy")},
                {10},
                {150, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_threatsInTraining")},
				{10},
				{100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_moves")},
                {10},
				{100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_movesDR")},
				{10},
				{100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_movesLS")},
                {10},
                {100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_gridWidth")},
                {10},
                {100, new tk<DanceLevelProperties, tkDefaultContext>.PropertyEditor("m_gridHeight")},
            });
    }
}
