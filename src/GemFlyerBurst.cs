/*
 * Spawns copies of a template object that first fan out from a start point in up to four timed
 * rings. After the last ring, all of them fly to an end point with staggered delays and a curved
 * sideways offset. Spawn sets the positions and returns the total duration. Update drives both
 * phases each frame and destroys the copies once every one has arrived, or when the component is
 * disabled.
 */
using UnityEngine;

public class GemFlyerBurst : MonoBehaviour {

    int m_particleCount = 0;

    public int m_particleCountPerBurst;
    public int m_burstCount = 0;
    int m_currentBurst = 0;
    public float m_burstTime;
    float m_totalBurstTime;

    public float m_burstRadius;
    
    public float m_burstRadiusRandomness;

    public float m_burstAngleRandomness;

    public float m_flyTime;

    public float m_totalDelaySpread;

    public GameObject m_particleObject;

    public GameObject[] m_particles;

    public Vector3[] m_burstOffsets;

    public float[] m_travelDelays;

    public Vector3 m_endPosition;
    public Vector3 m_startPosition;

    float m_currentTime = 0.0f;

    public AnimationCurve m_burstProgressCurve;
    public AnimationCurve m_travelProgressCurve;
    public AnimationCurve m_midOffsetCurve;

    const int m_maxParticlesPerBurst = 25;

    public float Spawn(Vector3 start, Vector3 end, int count)
    {
        m_startPosition = start;
        m_endPosition = end;

        // Must run before m_particleCount is recomputed, since Dispose walks the old count to
        // destroy the previous copies.
        Dispose();

        // The count is split into bursts of at most 25, then capped at four bursts. For example,
        // 60 gives 3 bursts of 20; 25 gives 2 bursts of 12, so 24 copies; 200 gives 9 bursts of
        // 22, cut to 4, so 88 copies.
        m_burstCount = count / m_maxParticlesPerBurst + 1;

        m_particleCountPerBurst = count / m_burstCount;

        if(m_burstCount > 4)
        {
            m_burstCount = 4;
        }

        m_particleCount = m_burstCount * m_particleCountPerBurst;
        m_totalBurstTime = m_burstCount * m_burstTime;

        m_particles = new GameObject[m_particleCount];
        m_burstOffsets = new Vector3[m_particleCount];
        m_travelDelays = new float[m_particleCount];
        for (int i = 0; i < m_particleCount; ++i)
        {
            m_particles[i] = Instantiate(m_particleObject, m_particleObject.transform.parent);
        }

        // Each copy in a burst gets its own slot on the circle. The index i keeps counting across
        // bursts, but the angle repeats every m_particleCountPerBurst, so every burst forms the
        // same ring. With zero copies the division gives infinity, hence the reset below.
        float circleRadianPerIteration = 2 * Mathf.PI / m_particleCountPerBurst;

        if(m_particleCount <= 0)
        {
            circleRadianPerIteration = 0.0f;
        }

        float delayPerParticle = m_totalDelaySpread / m_particleCount;

        for(int i = 0; i < m_particleCount; ++i)
        {
            float radiusRandomness = Random.Range(1.0f - m_burstRadiusRandomness, 1.0f + m_burstRadiusRandomness);
            float angleRandomness = Random.Range(-m_burstAngleRandomness * circleRadianPerIteration, m_burstAngleRandomness * circleRadianPerIteration);
            float offsetAngle = circleRadianPerIteration * i + angleRandomness;
            // Sine is on x and cosine on y, so angle 0 points along +Y; the radius varies by plus
            // or minus m_burstRadiusRandomness as a fraction.
            Vector3 burstOffset = new Vector3(Mathf.Sin(offsetAngle), Mathf.Cos(offsetAngle), 0.0f) * m_burstRadius * radiusRandomness;
            m_burstOffsets[i] = burstOffset;
            // Delays rise with the index up to just under m_totalDelaySpread, so copies from later
            // bursts also leave later.
            m_travelDelays[i] = i * delayPerParticle;
            m_particles[i].transform.position = m_startPosition;
        }
        // Only the first burst starts visible; Update reveals the rest one at a time.
        for(int i = 0; i < m_particleCountPerBurst; ++i)
        {
            m_particles[i].SetActive(true);
        }

        m_currentTime = 0.0f;
        m_currentBurst = 0;

        return m_totalBurstTime + m_flyTime;
    }

    void Update()
    {
        bool anyParticlesAlive = false;

        m_currentTime += Time.deltaTime;

        if (m_currentTime < m_totalBurstTime)
        {
            anyParticlesAlive = true;

            float time = m_currentTime - m_burstTime * m_currentBurst;

            float burstProgress = m_burstProgressCurve.Evaluate(time / m_burstTime);
            
            int firstParticle = m_currentBurst * m_particleCountPerBurst;
            int lastParticle = (m_currentBurst + 1) * m_particleCountPerBurst;

            for (int i = firstParticle; i < lastParticle; ++i)
            {
                m_particles[i].transform.position = Vector3.Lerp(m_startPosition, m_startPosition + m_burstOffsets[i], burstProgress);
            }
            // Reveals the next burst once this one's time is up. This never triggers on the last
            // burst, because time could exceed m_burstTime only past m_totalBurstTime, which the
            // outer check excludes.
            if(time > m_burstTime)
            {
                m_currentBurst++;
                for (int i = firstParticle + m_particleCountPerBurst; i < lastParticle + m_particleCountPerBurst; ++i)
                {
                    m_particles[i].SetActive(true);
                }
            }
        }
        else
        {
            for(int i = 0; i < m_particleCount; ++i)
            {
                // Progress starts after the burst phase plus this copy's delay, and negative
                // values are clamped to 0, so waiting copies sit at the start of their path. A
                // copy hides once the curve passes 0.99.
                float travelProgress = m_travelProgressCurve.Evaluate((m_currentTime - (m_totalBurstTime + m_travelDelays[i]))  / m_flyTime);
                travelProgress = Mathf.Max(travelProgress, 0.0f);

                if (travelProgress > 0.99f)
                {
                    m_particles[i].SetActive(false);
                }
                else
                {
                    Vector3 midOffset = m_burstOffsets[i] * m_midOffsetCurve.Evaluate(travelProgress);
                    m_particles[i].transform.position = Vector3.Lerp(m_startPosition + m_burstOffsets[i], m_endPosition, travelProgress) + midOffset;
                    anyParticlesAlive = true;
                }
            }
        }

        // The count check keeps an idle component from calling Dispose every frame.
        if(m_particleCount > 0 && !anyParticlesAlive)
        {
            Dispose();
        }
    }

    void Dispose()
    {
        Debug.Log(" Disposing Gem Flyer Burst Particles");
        if (m_particles != null)
        {
            for (int i = 0; i < m_particleCount; ++i)
            {
                if (m_particles[i] != null)
                {
                    Destroy(m_particles[i]);
                    m_particles[i] = null;
                }
            }
        }
        m_particleCount = 0;
    }

    private void OnDisable()
    {
        Dispose();
    }

    /// <summary>
    /// True from a Spawn with at least one copy until the flight finishes or Dispose runs.
    /// </summary>
    public bool AnyActiveParticles()
    {
        return m_particleCount > 0;
    }
}
