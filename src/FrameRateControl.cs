/*
 * Sets the render target each frame: 60 fps while there was key or touch input within the last
 * second, otherwise 30. The result is then raised to the highest rate any caller has locked, and
 * passed to RenderPerformance.
 */
using UnityEngine;
using System.Collections.Generic;
using BRIBERO;

public class FrameRateControl : Singleton<FrameRateControl> {

    const float m_coolDownTime = 1f;
    float m_lastInput;
    List<int> m_targetFps = new List<int>();

    const int m_interactiveFrameRate = 60;
    const int m_nonInteractiveFrameRate = 30;

    public void LockFrameRate(int minFrameRate)
    {
        m_targetFps.Add(minFrameRate);
    }

    /// <summary>
    /// Remove drops only one matching entry, so each LockFrameRate call needs its own
    /// UnlockFrameRate with the same value.
    /// </summary>
    public void UnlockFrameRate(int minFrameRate)
    {
        m_targetFps.Remove(minFrameRate);
    }

	public void Init()
	{
		
	}

    void Update()
    {
        float time = Time.time;

        if ((Input.anyKey) || (Input.touchCount > 0))
        {
            // Input pushes the deadline one second ahead; for example, input at time 10 keeps 60
            // fps until time 11.
            m_lastInput = time + m_coolDownTime;
        }

        int targetRenderRate = (m_lastInput >= time) ? m_interactiveFrameRate : m_nonInteractiveFrameRate;

        for (int i = 0; i < m_targetFps.Count; i++)
        {
            if(m_targetFps[i] > targetRenderRate)
            {
                targetRenderRate = m_targetFps[i];
            }
        }

        RenderPerformance.Instance.TargetFrameRate = targetRenderRate;
    }
}
