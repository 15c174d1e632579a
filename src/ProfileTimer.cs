/*
 * Stores a tag and the real time since startup when created, and reads the clock again in Dispose
 * when the using block ends.
 */
using UnityEngine;
using System;

/**
 *  Simple utility for timing things for profiling purposes. Measures total wall time for the
 *  code block inside a "using" wrapper. Total time is derived from Time.realtimeSinceStartup.
 */
public class ProfileTimer : IDisposable
{

    public ProfileTimer(string tag)
    {
        m_tag = tag;
        m_timeStart = Time.realtimeSinceStartup;
    }

    public void Dispose()
    {
        float time = Time.realtimeSinceStartup;
    }

    string m_tag;
    float m_timeStart;
}
