/*
 * Holds star-point thresholds per row, which the serializer loads from a CSV text asset into a
 * list. CalculateValues numbers the rows from 1 in list order and skips null entries while still
 * counting their positions.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;
using BRIBERO.CSV;

[System.Serializable]
public class StarPointTargets 
{
    public float m_oneStarPoints = 0;
    public float m_twoStarPoints = 0;
    public float m_threeStarPoints = 0;

    [SerializeField] private int m_index = 0;    

    public int Index
    {
        get { return m_index; }
        set { m_index = value; }
    }

    public static void CalculateValues(List<StarPointTargets> list)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            StarPointTargets element = list[i];
            if (element != null)
            {
                // A null at position 1 leaves the row at position 2 with index 3.
                element.Index = (i + 1);
            }
        }
    }
}

public class StarPointTargetBehaviour : BaseBehavior
{
    [SerializeField] public TextAsset m_textAsset = null;
    [SerializeField] public List<StarPointTargets> m_targets;
    private CSVSerializer<StarPointTargets> m_serializer = new CSVSerializer<StarPointTargets>();

    public void Load()
    {
        m_serializer.Load(m_textAsset, m_targets);
    }
}
