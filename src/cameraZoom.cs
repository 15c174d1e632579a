/*
 * Eases the camera's field of view and position over m_fovChangeTime using a shared curve.
 * FovChange sets a new target view angle from the current one, while LookAtChange and LookAtReturn
 * move the camera position toward a target or back to the saved position. All three restart the
 * same timer, so starting one change restarts the other's progress as well. Once the timer passes
 * the duration, position following stops.
 */
using UnityEngine;

public class cameraZoom : MonoBehaviour {
    public AnimationCurve m_fovChangeCurve;
    Camera m_camera;
    public float m_fovChangeTime = 1.0f;
    public float m_timer;
    float m_targetFov;
    float m_normalFov;
    Transform m_targetLookAt;
    Transform m_startTransform;
    bool m_changeLookAt;
    Vector3 m_returnTransform;
    Vector3 m_flowLookat = Vector3.zero;

    void Awake()
    {
        m_camera = GetComponent<Camera>();
        m_targetFov = m_camera.fieldOfView;
        m_normalFov = m_camera.fieldOfView;
    }

    public void FovChange(float f)
    {
        m_targetFov = f;
        m_normalFov = m_camera.fieldOfView;
        m_timer = 0.0f;
    }
    public void LookAtChange(GameObject t)
    {
        m_returnTransform = m_camera.transform.position;
        m_targetLookAt = t.transform;
        m_flowLookat = Vector3.zero;
        m_flowLookat = m_camera.transform.position;
        m_changeLookAt = true;
        m_timer = 0;
    }
    public void LookAtReturn()
    {
        // A new GameObject is created each call only to hold the return position as a target.
        m_targetLookAt = new GameObject().transform;
        m_targetLookAt.position = m_returnTransform;
        m_flowLookat = Vector3.zero;
        m_flowLookat = m_camera.transform.position;
        m_changeLookAt = true;
        m_timer = 0;

    }

    // Update is called once per frame
    void Update()
    {
        if (m_timer <= m_fovChangeTime)
        {
            m_timer += Time.deltaTime;



            float s = Mathf.Lerp(m_normalFov, m_targetFov, m_fovChangeCurve.Evaluate(m_timer / m_fovChangeTime));
            m_camera.fieldOfView = s;
            if (m_changeLookAt)
            {
                // The lerp starts from the last frame's position, not a fixed start, so movement
                // compounds; with a curve value of 0.5 each frame halves the remaining distance.
                m_flowLookat = Vector3.Lerp(m_flowLookat, m_targetLookAt.transform.position, m_fovChangeCurve.Evaluate(m_timer / m_fovChangeTime));
                m_camera.transform.position = m_flowLookat;
            }
            

        }
        else
        {
            m_changeLookAt = false;
        }



    }
}
