/*
 * Spawns a number of FlyingParticles in waves arranged on a ring around a start point and sends
 * each one to an end transform, reporting every arrival. Spawn accepts a request only while no
 * burst is running. Update releases the particles wave by wave after the initial delay.
 * DestinationReached clears Spawning once all particles have landed and none remain to spawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StepsDoneBurst : MonoBehaviour {

    [SerializeField]
    private float m_minSpawn;
    [SerializeField]
    private float m_maxSpawn;
    [SerializeField]
    private float m_spawnDelay;
    [SerializeField]
    private FlyingParticle m_particleObject;
    [SerializeField]
    private List<FlyingParticle> m_particles;

    [SerializeField]
    private Transform m_endPosition;

    [SerializeField]
    private Vector3 m_startPosition;
    [SerializeField]
    private float m_burstRadiusRandomness;
    [SerializeField]
    private float m_burstAngleRandomness;
    [SerializeField]
    private float m_burstRadius;
    private Action m_onDestinationReached;
    private Action m_onComplete;

    private int m_particleLeftToSpawn;
    private int m_currentBurst;
    private float m_totalBurstTime;
    private Color m_color;
    private bool m_speedUp = false;

    public bool Spawning { get; set; }

    private float m_currentTime;
    private float m_spawnCooldown;

    public void Spawn(Vector3 start, Transform end, int count, Color color, Action onDestinationReached, float delay)
    {
        // Requests made while a burst is running are ignored rather than queued. The delay becomes
        // the cooldown before the first wave.
        if(!Spawning)
        {
            m_startPosition = start;
            m_endPosition = end;
            m_particleLeftToSpawn = count;
            m_color = color;
            m_onDestinationReached = onDestinationReached;
            Spawning = true;
            m_spawnCooldown = delay;
        }
    }

    void Update ()
    {
        if(m_particleLeftToSpawn > 0)
        {
            if(m_spawnCooldown > 0f) //if in delay, then decrease the cooldown
            {
                m_spawnCooldown -= Time.deltaTime;
            }
            else //spawn particles
            {
                float spawnMultiplier = UnityEngine.Random.RandomRange(m_minSpawn, m_maxSpawn);  
                // Each wave takes a random fraction of what remains, with a minimum of one. For
                // example, 10 left with a multiplier of 0.35 gives 3 particles spaced 2π/3 radians
                // apart.
                int amountToSpawn = (int)(spawnMultiplier * m_particleLeftToSpawn);
                if (amountToSpawn <= 0)
                {
                    amountToSpawn = 1;
                }

                float angleToSpawn = 0;
                if (amountToSpawn > 0)
                {
                    angleToSpawn = 2 * Mathf.PI / amountToSpawn;
                }

                for (int i = 0; i < amountToSpawn && m_particleLeftToSpawn > 0; i++)
                {
                    m_particleLeftToSpawn--;
                    // The radius varies around 1 by m_burstRadiusRandomness, and the angle jitters
                    // by m_burstAngleRandomness as a fraction of the spacing. Sin on x and cos on
                    // y put angle 0 straight above the start.
                    float radius = UnityEngine.Random.Range(1f - m_burstRadiusRandomness, 1f + m_burstRadiusRandomness);
                    float angleVariance = UnityEngine.Random.Range(-m_burstAngleRandomness * angleToSpawn, m_burstAngleRandomness * angleToSpawn);
                    float angle = angleToSpawn * i + angleVariance;
                    Vector3 particlePosition = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * m_burstRadius * radius;
                    Vector3 spawPositionFinal = m_startPosition + particlePosition;
                    // Particles are parented to this object's parent, making them siblings of the
                    // emitter rather than its children.
                    FlyingParticle flyingParticle = Instantiate(m_particleObject, spawPositionFinal, Quaternion.identity, transform.parent).GetComponent<FlyingParticle>();
                    flyingParticle.SetupParticle(m_endPosition.transform.position, m_color, DestinationReached);
                    m_particles.Add(flyingParticle);
                    if (m_speedUp)
                        flyingParticle.DoubleSpeed();
                }
                m_spawnCooldown = m_spawnDelay; //add delay
            }
        }
    }

    private void Dispose()
    {
        if (m_particles != null)
        {
            for (int i = 0; i < m_particles.Count; i++)
            {
                if (m_particles[i] != null)
                {
                    Destroy(m_particles[i].gameObject);
                }
            }
            // Destroyed entries are dropped from the list, so AnyActiveParticles no longer
            // reports them.
            m_particles.Clear();
            // A burst with particles still to spawn keeps Spawning set, so Update resumes its
            // waves when the component is enabled again.
            if (m_particleLeftToSpawn <= 0)
            {
                Spawning = false;
            }
        }
    }

    private void OnDisable()
    {
        Dispose();
    }

    public bool AnyActiveParticles()
    {
        return m_particles.Count > 0;
    }

    public void SpeedUpParticle()
    {
        UnityEngine.Debug.Log("---------------------- Speeding Up particle");
        for (int i = 0; i < m_particles.Count; i++)
        {
            m_particles[i].DoubleSpeed();
        }
        // The flag and the halved delay carry into later bursts, since Spawn resets neither.
        m_speedUp = true;
        // Halving the current cooldown also shortens a wave that is already waiting.
        m_spawnCooldown /= 2;
        m_spawnDelay /= 2;
    }

    private void DestinationReached(FlyingParticle flyingParticle)
    {
        m_particles.Remove(flyingParticle);
        Destroy(flyingParticle.gameObject);

        if(m_onDestinationReached != null)
        {
            // Called once for each arriving particle, before the completion check.
            m_onDestinationReached();
        }

        // Comes true only once the last particle lands and no waves are still waiting on their delay.
        if (m_particles.Count == 0 && m_particleLeftToSpawn <= 0)
        {
            Spawning = false;
            if(m_onComplete != null)
            {
                m_onComplete();
            }
        }
    }
}
