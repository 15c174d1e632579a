/*
 * Moves a group of cameras to a target field of view or height, either at once or eased over
 * m_lerpTime seconds along m_lerpCurve. The Lerp methods record each camera's starting value,
 * reset the shared m_time and start a coroutine. That coroutine advances m_time by frame time and
 * applies the curve until m_time passes m_lerpTime. Null cameras in the array are skipped
 * everywhere.
 */
using UnityEngine;
using System.Collections;

public class SplineCameraActions : MonoBehaviour
{
    public Camera[] m_cameras;
    public float m_lerpTime;
    public AnimationCurve m_lerpCurve;
    public float m_lerpHeight;

    /// <summary>
    /// The start arrays are sized to m_cameras on first use and reused afterwards.
    /// </summary>
    float[] m_startFOV;
    float m_targetFOV;
    /// <summary>
    /// Shared by the FOV and height coroutines; starting either lerp resets it to zero.
    /// </summary>
    float m_time;
    private float m_targetHeight;
    private float[] m_startHeight;

    public void LerpFOV(float targetFOV)
    {
        m_targetFOV = targetFOV;
        if(m_startFOV == null)
        {
            m_startFOV = new float[m_cameras.Length];
        }
        for (int i = 0; i < m_cameras.Length; i++)
        {
            if(m_cameras[i] != null)
            {
                m_startFOV[i] = m_cameras[i].fieldOfView;
            }
        }
        m_time = 0;
        StartCoroutine(AdjustFOVCoroutine());
    }

    public void SetFOV(float targetFOV)
    {
        m_targetFOV = targetFOV;

        for (int i = 0; i < m_cameras.Length; i++)
        {
            if (m_cameras[i] != null)
            {
                m_cameras[i].fieldOfView = m_targetFOV;
            }
        }
    }

    public void SetHeight(float targetHeight)
    {
        m_targetHeight = targetHeight;
        for (int i = 0; i < m_cameras.Length; i++)
        {
            if (m_cameras[i] != null)
            {
                // Only y changes; x and z are kept.
                Vector3 newPos = new Vector3(m_cameras[i].transform.position.x, targetHeight, m_cameras[i].transform.position.z);
                m_cameras[i].transform.position = newPos;
            }
        }
    }

    public void LerpHeight(float targetHeight)
    {
        m_targetHeight = targetHeight;
        if (m_startHeight == null)
        {
            m_startHeight = new float[m_cameras.Length];
        }
        for (int i = 0; i < m_cameras.Length; i++)
        {
            if (m_cameras[i] != null)
            {
                m_startHeight[i] = m_cameras[i].transform.position.y;
            }
        }
        m_time = 0;
        StartCoroutine(AdjustHeightCoroutine());
    }

    private IEnumerator AdjustFOVCoroutine()
    {
        // With m_lerpTime 0.5 and 0.2 s frames, m_time goes 0.2, 0.4, 0.6, so the last two steps
        // apply the curve at 1.2 rather than at exactly 1.
        while (m_time < m_lerpTime)
        {
            m_time += Time.deltaTime;
            AdjustFOV();

            yield return null;
        }

        AdjustFOV();

        yield return null;
    }

    private IEnumerator AdjustHeightCoroutine()
    {
        while (m_time < m_lerpTime)
        {
            m_time += Time.deltaTime;
            AdjustHeight();

            yield return null;
        }

        AdjustHeight();

        yield return null;
    }

    private void AdjustFOV()
    {
        // Fraction of the lerp time elapsed, mapped through the curve to the blend factor between
        // start and target.
        float percent = m_time / m_lerpTime;

        float rate = m_lerpCurve.Evaluate(percent);

        for (int i = 0; i < m_cameras.Length; i++)
        {
            if (m_cameras[i] != null)
            {
                m_cameras[i].fieldOfView = Mathf.Lerp(m_startFOV[i], m_targetFOV, rate);
            }
        }
    }

    private void AdjustHeight()
    {
        float percent = m_time / m_lerpTime;

        float rate = m_lerpCurve.Evaluate(percent);
        for (int i = 0; i < m_cameras.Length; i++)
        {
            if (m_cameras[i] != null)
            {
                // Each camera blends from its own recorded start height toward the same target.
                float newVal = Mathf.Lerp(m_startHeight[i], m_targetHeight, rate);
                Vector3 newPos = new Vector3(m_cameras[i].transform.position.x, newVal, m_cameras[i].transform.position.z);
                m_cameras[i].transform.position = newPos;
            }
        }
    }
}
