/*
 * Steps the sibling particle system by unscaled frame time, so it moves even when timeScale is
 * zero.
 */
using UnityEngine;

public class SimulateParticlesWhenPaused : MonoBehaviour
{
    private ParticleSystem m_particleSystem;

    void Awake()
    {
        m_particleSystem = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        m_particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
    }
}
