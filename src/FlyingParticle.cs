/*
 * Moves one tinted UI particle toward a fixed end point at constant speed while it grows from zero
 * to a random size, and reports arrival through the callback given to SetupParticle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FlyingParticle : MonoBehaviour {
    [SerializeField]
    Image m_image;
    [SerializeField]
    Image m_glow;
    [SerializeField]
    float m_speed;
    [SerializeField]
    float m_minScaleRate;
    [SerializeField]
    float m_maxsScaleRate;
    [SerializeField]
    float m_minScale;
    [SerializeField]
    float m_maxsScale;
    [SerializeField]
    float m_minRotation;
    [SerializeField]
    float m_maxsRotation;

    Vector3 m_endPosition;
    float m_scaleLimit = 1f;
    Vector3 m_scalingRate = new Vector3(1, 1, 1);
    Action<FlyingParticle> m_onDestinationReached;

    public void SetupParticle(Vector3 endPosition, Color color, Action<FlyingParticle> OnDestinationReached)
    {
        m_endPosition = endPosition;
        m_onDestinationReached = OnDestinationReached;
        m_image.color = color;
        m_glow.color = color;

        transform.localScale = Vector3.zero;

        // The random factor multiplies the existing rate vector, which starts at (1, 1, 1).
        float scaleRate = UnityEngine.Random.RandomRange(m_minScaleRate, m_maxsScaleRate);
        m_scalingRate *= scaleRate;
        m_scaleLimit = UnityEngine.Random.RandomRange(m_minScale, m_maxsScale);

        float rotation = UnityEngine.Random.RandomRange(m_minRotation, m_maxsRotation);
        Quaternion q = transform.localRotation;
        q.z = rotation;
        transform.localRotation = q;
    }

	void Update ()
    {

        // Growth checks only the x scale and adds a whole frame's step, so the final scale can
        // pass the limit by one step.
        if(transform.localScale.x < m_scaleLimit)
        {
            transform.localScale += m_scalingRate * Time.deltaTime;

        }

        // Within 1 unit the particle stops moving and invokes the callback every frame until its
        // owner removes or destroys it.
        if (Vector3.Distance(transform.position, m_endPosition) > 1f) //move until reached
        {
            transform.position = Vector3.MoveTowards(transform.position, m_endPosition, m_speed * Time.deltaTime);
        }
        else
        {
            if(m_onDestinationReached != null)
            {
                m_onDestinationReached(this);
            }
        }	
	}

    public void DoubleSpeed()
    {
        m_speed *= 2;
        m_scalingRate *= 2;
    }
}
