/*
 * An integer that steps through a range and wraps at either end, while direct assignment clamps
 * instead of wrapping.
 */
using UnityEngine;

namespace BRIBERO
{
    public class CircularIndex
    {
        private int m_min, m_max, m_value;

        public CircularIndex(int minInclusive, int maxExclusive)
        {
            m_min = minInclusive;
            // Stored as an inclusive upper bound: (0, 3) gives the range 0 to 2.
            m_max = maxExclusive - 1;
            m_value = minInclusive;
        }

        public int Value
        {
            get { return m_value; }
            set { m_value = Mathf.Clamp(value, m_min, m_max); }
        }

        public static CircularIndex operator ++(CircularIndex circularIndex)
        {
            // With range 0 to 2, incrementing from 2 gives 3, which exceeds the maximum, so it
            // wraps to 0; the instance itself is changed and returned.
            int index = ++circularIndex.m_value > circularIndex.m_max ? circularIndex.m_min : circularIndex.m_value;
            circularIndex.m_value = index;
            return circularIndex;
        }

        public static CircularIndex operator --(CircularIndex circularIndex)
        {
            int index = --circularIndex.m_value < circularIndex.m_min ? circularIndex.m_max : circularIndex.m_value;
            circularIndex.m_value = index;
            return circularIndex;
        }

        public void Randomise()
        {
            // Random.Range with ints excludes its upper bound, so the +1 makes m_max reachable.
            Value = Random.Range(m_min, m_max + 1);
        }
    }
}
