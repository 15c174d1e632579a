/*
 * Converts an accumulated sub-stat into a main stat level using a table of rows whose costs come
 * from m·n^k + c. CalculatePoints must run first, because it fills in each row's index,
 * evaluation, requirement and running total, which the lookups read. CalculateMainStat finds the
 * row that a sub-stat falls in, and the remaining helpers measure progress within that row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FullInspector;

public class StatGradients
{
    [Serializable]
    public class GradientElement
    {        
        public float m_m = 0;
        public float m_k = 0;
        public float m_c = 0;

        [SerializeField] private int m_index = 0;
        [SerializeField] private float m_rowEvaluation = 0;
        [SerializeField] private float m_newSubPointsForNextPoint = 0;
        [SerializeField] private float m_totSubPointForNextPoint = 0;

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        public float RowEvaluation
        {
            get { return m_rowEvaluation; }
            set { m_rowEvaluation = value; }
        }

        public float NewSubPointsForNextPoint
        {
            get { return m_newSubPointsForNextPoint; }
            set { m_newSubPointsForNextPoint = value; }
        }

        public float TotSubPointsForNextPoint
        {
            get { return m_totSubPointForNextPoint; }
            set { m_totSubPointForNextPoint = value; }
        }
    }

    public static void CalculatePoints(List<GradientElement> list)
    {
        float tot = 0;
        float newsub = 0;

        for (int i = 0; i < list.Count; ++i)
        {
            GradientElement e = list[i];
            e.Index = i + 1;
            // Row n evaluates to m·n^k + c; with m 2, k 1 and c 1, rows 1, 2 and 3 give 3, 5 and
            // 7.
            e.RowEvaluation = e.m_m * Mathf.Pow(i + 1, e.m_k) + e.m_c;

            newsub += e.RowEvaluation;
            // Each requirement is a running sum of evaluations, giving 3, 8 and 15 in the example.
            // Their running sum, 3, 11 and 26, is the sub-stat at which each row is complete.
            e.NewSubPointsForNextPoint = newsub;

            tot += newsub;
            e.TotSubPointsForNextPoint = tot;
        }
    }

    public static int CalculateMainStat(List<GradientElement> list, float subStat)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            // The loop subtracts requirements until the value goes negative. Sub-stat 10 against
            // 3, 8 and 15 gives 7, then -1, so it lands in row 1. A value beyond every row returns
            // the last row, and an empty list returns -1.
            subStat -= list[i].NewSubPointsForNextPoint;
            if (subStat < 0)
            {
                return i;
            }
        }

        return list.Count - 1;
    }

    public static float GetRowFraction(List<GradientElement> list, float currentSubStat, int currentRow = -1)
    {
        // If row is negative, recalculate row
        if (currentRow == -1)
        {
            currentRow = CalculateMainStat(list, currentSubStat);
        }

        // Calculate remainder
        float rowStart = 0;
        if (currentRow > 0)
        {
            // Progress starts from the previous row's cumulative total. In the example, row 1
            // starts at 3, so sub-stat 10 is 7 of 8, a fraction of 0.875.
            rowStart = (list[currentRow - 1]).TotSubPointsForNextPoint;
        }

        float remainder = currentSubStat - rowStart;
        float rowEnd = (list[currentRow]).NewSubPointsForNextPoint;

        if (remainder > rowEnd)
        {
            return 1.0f;
        }

        float finalFrac = remainder / rowEnd;
        return finalFrac;
    }

    public static float GetRowAbsolute(List<GradientElement> list, float currentSubStat, int currentRow = -1)
    {
        // If row is negative, recalculate row
        if (currentRow == -1)
        {
            currentRow = CalculateMainStat(list, currentSubStat);
        }

        // Calculate remainder
        float rowStart = 0;
        if (currentRow > 0)
        {
            rowStart = (list[currentRow - 1]).TotSubPointsForNextPoint;
        }

        float remainder = currentSubStat - rowStart;
        float rowEnd = (list[currentRow]).NewSubPointsForNextPoint;

        // Past the row's end this returns 1.0; otherwise it returns the raw sub-points into the
        // row, which is 7 in the example.
        if (remainder > rowEnd)
        {
            return 1.0f;
        }


        return remainder;
    }

    public static float GetNewSubstatsForNextPoint(List<GradientElement> list, float currentSubStat, int currentRow = -1)
    {
        // If row is negative, recalculate row
        if (currentRow == -1)
        {
            currentRow = CalculateMainStat(list, currentSubStat);
        }

        return (list[currentRow]).NewSubPointsForNextPoint;
    }
}


public class StatGradientsBehaviour : BaseBehavior
{
    [SerializeField]
    public List<StatGradients.GradientElement> m_gradients;    
}
