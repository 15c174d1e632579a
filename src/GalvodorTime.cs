/*
 * Extends BRIBERO.Time with an adaptive animation timer and an autonomous UI timer, both
 * registered in Awake. Its wrappers cast GalvodorTimers to the base class's int ids. The UTC
 * offset comes from a native Android call and is cached. The value -1 means both not yet fetched
 * and failed, so after a failure every call tries again and returns 0.
 */
using Zenject;
using UnityEngine;
using BRIBERO;

public class GalvodorTime : BRIBERO.Time
{
	private static int m_UTCOffsetSeconds = -1;

	public GalvodorTime()
	{
	}

	void Awake()
	{
		AddAdaptiveTime(GalvodorTimers.Animation);
		AddAutonomousTime(GalvodorTimers.UI);
	}

	public float GetDeltaTime(GalvodorTimers timerID)
	{
		return GetDeltaTime((int)timerID);
	}

	public bool SetTimeScale(GalvodorTimers timerID, float scale)
	{
		return SetTimeScale((int)timerID, scale);
	}

	public bool AddAutonomousTime(GalvodorTimers timerID)
	{
		return AddAutonomousTime((int)timerID);
	}

	public bool AddAdaptiveTime(GalvodorTimers timerID)
	{
		return AddAdaptiveTime((int)timerID);
	}

	public static int GetUTCOffsetSeconds()
	{
        if (m_UTCOffsetSeconds == -1)
        {
		    m_UTCOffsetSeconds = BRIBERO.AssetBundles.Utility.CallAndroidStaticCustomFunction<int>("Custom", "GetSecondsFromUTC", null, -1);
        }

        if (m_UTCOffsetSeconds == -1)
        {
            return 0;
        }

        return m_UTCOffsetSeconds;
    }

    public static int GetUTCOffsetHours()
    {
        // Integer division truncates toward zero: 19800 seconds gives 5, and -12600 gives -3.
        return GetUTCOffsetSeconds() / 3600;
    }
}
