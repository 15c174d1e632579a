/*
 * Holds tile population limits for each rank and rank step, loaded from a CSV text asset.
 * CalculateValues numbers the rows from 1 by list position, and GetRow picks the row that applies
 * to a given rank and step.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;
using BRIBERO.CSV;

[System.Serializable]
public class TilePopulationLimits
{
    public float m_rank = 0;
    public float m_rankStep = 0;    
    public float m_minObjectives = 0;
    public float m_maxObjectives = 0;
    public float m_minColours = 0;
    public float m_maxOfColour = 0;
    public float m_maxPerStar = 0;
    public float m_objMoves = 0;
    public float m_objInc = 0;
    public float m_levelMoves = 0;
    
    [SerializeField] private int m_index = 0;

    public int Index
    {
        get { return m_index; }
        set { m_index = value; }
    }

    public static void CalculateValues(List<TilePopulationLimits> list)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            TilePopulationLimits element = list[i];
            if (element != null)
            {
                element.Index = (i + 1);
            }
        }
    }
}

public class TileLimitBehaviour : BaseBehavior
{
    [SerializeField] public TextAsset m_textAsset = null;
    [SerializeField] public List<TilePopulationLimits> m_limits;
    private CSVSerializer<TilePopulationLimits> m_serializer = new CSVSerializer<TilePopulationLimits>();

    public void Load()
    {
        m_serializer.Load(m_textAsset, m_limits);
    }

    public TilePopulationLimits GetRow(int rank, int rankStep)
    {        
        // Rows must be sorted by rank, then by step. The scan starts at 1 so that i-1 is valid and
        // returns the last row at or before the requested position: with rows (1,0), (1,2) and
        // (2,0), rank 1 step 1 gives (1,0). A request before the first row still gets row 0, a
        // request past every row gets the last one, and an empty list throws.
        for (int i = 1; i < m_limits.Count; ++i)
        {
            TilePopulationLimits e = m_limits[i];
            // A row stops the scan once it is past the given rank, or at that rank and past
            // the given step.
            if (e.m_rank > rank || (e.m_rank == rank && e.m_rankStep > rankStep))
            {                
                return m_limits[i-1];
            }
        }
        
        return m_limits[m_limits.Count - 1];
    }
}
