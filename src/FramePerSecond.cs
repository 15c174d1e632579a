/*
 * Keeps a rolling average frame rate over the last 20 frames and stores it in a static property
 * every frame. Twice a second, it shows the value in a Text and passes the same string to
 * analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FramePerSecond : MonoBehaviour
{
    [Inject]
    private AnalyticsHelper m_analyticsHelper;

    public int m_tickindex;
    public float m_ticksum;
    public float[] m_ticklist;
    public float result;

    public Text fps;

    public float nextTime = 0;
    public bool isAccurate;
    private int countAccurate;

    public static float m_TempResult { get; set; }

    // Use this for initialization
    void Start ()
    {
        m_ticklist = new float[20];
        nextTime = Time.time;
        isAccurate = false;
        countAccurate = 0;
    }

	// Update is called once per frame
	void Update ()
    {
        m_TempResult = CalculateAVGOfFPS(1 / Time.unscaledDeltaTime);
        if (fps != null && Time.time >= nextTime)
        {
            fps.text = "FPS: " + string.Format("{0:0.0}", m_TempResult);
            // Adding 0.5 to the schedule rather than to Time.time keeps updates on a fixed
            // half-second grid.
            nextTime += 0.5f;
            m_analyticsHelper.SetElementData("Average FPS", fps.text);
        }
	}

    private float CalculateAVGOfFPS(float newtick)
    {  
        // The running sum drops the slot's old value and adds the new one. Until 20 frames have
        // passed, empty slots count as 0; e.g. 5 frames at 60 fps give 300 / 20 = 15.
        m_ticksum -= m_ticklist[m_tickindex];
        m_ticksum += newtick;
        m_ticklist[m_tickindex] = newtick;
        m_tickindex = (m_tickindex + 1);
        if (m_tickindex == 20)
        {
            m_tickindex = 0;
            // countAccurate is checked before it is incremented, so isAccurate turns true on the
            // 22nd wrap, after 440 frames.
            if (countAccurate > 20)
            {
                isAccurate = true;
            }
            countAccurate++;
        }
        result = m_ticksum / 20;
        return result;
    }
}
