using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Helper for transition particles to points between the available options
/// </summary>
[Serializable]
public class ParticleTransitionHelper : IDisposable
{
    /// <summary>
    /// Represents the particle effect that will be created and spawned
    /// </summary>
    [SerializeField]
    private List<ParticleTransitionPathRecord> m_paths;

    /// <summary>
    /// Represents a single particle instance that is in progress
    /// </summary>
    private class ParticleTracker
    {
        //the object representation of the effect to be created
        public ParticleTransitionObject TransitionObject;

        //how long has this particle been alive? Slightly off / okay since we are using real time.
        public float Age;

        //the calculated path of this particle
        public readonly ParticleTransitionPathData PathData;

        //Corresponding game object this particle represents
        public GameObject Effect;

        //cached reference to the particle component on the game object
        public readonly ParticleSystem Particles;
        //the person the creates the particle
        public GameObject Source;

        /// <summary>
        /// Constructor, source is the handle allowing cleanup operations upon completion
        /// </summary>
        public ParticleTracker(ParticleTransitionPathData pathData, ParticleTransitionObject transitionObject, GameObject effectSource)
        {
            // The effect spawns at the source position right away, before any path update runs.
            Effect = GameObject.Instantiate<GameObject>(transitionObject.Effect, pathData.SourcePos, Quaternion.identity);
            Effect.gameObject.SetActive(true);
            //set properties
            Age = 0f;
            PathData = pathData;
            Particles = Effect.GetComponent<ParticleSystem>();
            TransitionObject = transitionObject;
            Source = effectSource;
        }
    }

    /// <summary>
    /// Describes all potential effects / sets of effects that can be created
    /// </summary>
    [SerializeField]
    private List<ParticleTransitionObjectRecord> m_effects;

    /// <summary>
    /// the camera used to shift coordinates between screen and world space
    /// </summary>
    [SerializeField]
    private Camera m_particleCamera;

    /// <summary>
    /// Parent to group up particles to
    /// </summary>
    [SerializeField]
    public GameObject m_particleParent;

    /// <summary>
    /// Ongoing logic for particle creation
    /// </summary>
    List<ParticleTracker> m_ActiveParticles = new List<ParticleTracker>(); 

    /// <summary>
    /// One time effects that are expire or are complete 
    /// </summary>
    List<ParticleTracker> m_InactiveParticles = new List<ParticleTracker>();

    /// <summary>
    /// Given a world source and a path, handles any conversions to get from A-B
    /// </summary>
    /// <param name="source"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    private ParticleTransitionPathData GetPathData(GameObject source, ParticleTransitionPath path)
    {
        ParticleTransitionPathData pathData = new ParticleTransitionPathData();
        // Both ends go UI to screen to world through the particle camera; a null object, a missing
        // Image or a missing camera gives the world origin.
        pathData.SourcePos = ScreenSpaceToWorldSpace(OverlaySpaceToScreenSpace(source));
        pathData.TargetPos = ScreenSpaceToWorldSpace(OverlaySpaceToScreenSpace(path.Target));

        // Depth is flattened to zero so the effect moves on one plane whatever the camera
        // distance.
        pathData.SourcePos.z = 0;
        pathData.TargetPos.z = 0;

        pathData.Path = path;

        return pathData;
    }

    /// <summary>
    /// Creates an instance of the effect, and plays the full path.
    /// </summary>
    /// <param name="source">Source of the particles</param>
    /// <param name="effectKey">Key for the desired effect</param>
    public void SpawnParticle(GameObject source, string effectKey)
    {
        ParticleTransitionObjectRecord effectData = KeyValuePairExtentions.GetFirstOrDefault<ParticleTransitionObject, ParticleTransitionObjectRecord>(m_effects, effectKey);

        if (effectData != null)
        {
            // The path is found by the effect's own PathKey, using the same suffix and empty-key
            // fallback rules.
            ParticleTransitionPathRecord pathData = KeyValuePairExtentions.GetFirstOrDefault<ParticleTransitionPath, ParticleTransitionPathRecord>(m_paths, effectData.TransitionObject.PathKey);
            if (pathData != null)
            {
                ParticleTransitionPathData pData = GetPathData(source, pathData.Path);

                ParticleTracker pt = new ParticleTracker(pData, effectData.TransitionObject, source);
                m_ActiveParticles.Add(pt);

                if (m_particleParent != null)
                {
                    // Parenting keeps the world position set at spawn; SetAsLastSibling makes it
                    // draw after its siblings.
                    pt.Effect.transform.SetParent(m_particleParent.transform, false);
                    pt.Effect.transform.SetAsLastSibling();
                }

                if (!string.IsNullOrEmpty(effectData.TransitionObject.SourceStartTrigger))
                {
                    AnimationTrigger trigger = source.GetComponent<AnimationTrigger>();
                    if (trigger != null)
                    {
                        trigger.TriggerAnimationEvent(effectData.TransitionObject.SourceStartTrigger);
                    }
                }

                if (effectData.TransitionObject.StartEvent != null)
                {
                    effectData.TransitionObject.StartEvent.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Converts screen space coordinates to world space, or returns zero on fail
    /// </summary>
    /// <param name="pos">pos in screen space</param>
    /// <returns></returns>
    public Vector3 ScreenSpaceToWorldSpace(Vector3 pos)
    {
        if (m_particleCamera == null)
        {
            Vector3 ret = Vector3.zero;
            return ret;
        }
        
        return m_particleCamera.ScreenToWorldPoint(pos);
    }

    /// <summary>
    /// Converts an overlay position to the screen space equivalent.
    /// Essentially, where would it be drawn at if we draw it off the UI camera?
    /// </summary>
    /// <param name="targetObject">The ui target object</param>
    /// <returns></returns>
    public static Vector3 OverlaySpaceToScreenSpace(GameObject targetObject)
    {
        if (targetObject == null)
        {
            return new Vector3(0f, 0f, 0f);
        }

        RectTransform targetTransform = targetObject.GetComponent<RectTransform>();
        if (targetTransform == null)
        {
            return new Vector3(0f, 0f, 0f);
        }
        Vector3 worldPos = targetTransform.transform.position;

        Image image = targetObject.GetComponent<Image>();
        // Only objects with an Image are converted; anything else maps to the screen origin.
        if(image == null)
        {
            //Not yet supported
            return new Vector3(0f, 0f, 0f);
        }

        if (image.canvas != null)
        {
            Canvas parentCanvas = image.canvas;

            Camera canvasCam = parentCanvas.worldCamera;
            if (canvasCam)
                return canvasCam.WorldToScreenPoint(worldPos);
        }
        // With no canvas camera, a screen-space overlay canvas is assumed, where world position
        // already equals screen position.
        return RectTransformUtility.WorldToScreenPoint(null, targetTransform.position);
    }

    /// <summary>
    /// Update function for particle effects
    /// </summary>
    public void Update()
    {
        float dt = BRIBERO.Singleton<BRIBERO.Time>.Instance.DeltaTime;

        // Both loops run backwards because finished trackers are removed from the list during the
        // loop.
        for(int i = m_ActiveParticles.Count - 1; i >= 0; i--)
        {
            ActiveParticleUpdate(m_ActiveParticles[i], dt);
        }
        for (int i = m_InactiveParticles.Count - 1; i >= 0; i--)
        {
            ParticleTracker pt = m_InactiveParticles[i];
            
            ParticleSystem particleSystem = pt.Particles;

            //If we have a particle system, wait until the particles are gone, otherwise, we have nothing to wait for
            if(!particleSystem || !particleSystem.IsAlive())
            {
                GameObject.Destroy(pt.Effect);
                m_InactiveParticles.Remove(pt);
            }
        }
    }

    /// <summary>
    /// Control for an effect that is active
    /// </summary>
    /// <param name="particleTracker">Currently active particle group</param>
    /// <param name="dt">delta time this frame</param>
    private void ActiveParticleUpdate(ParticleTracker particleTracker, float dt)
    {
        ParticleTransitionObject type = particleTracker.TransitionObject;
        float newAge = particleTracker.Age + dt;
        // A null transition object gives zero duration, so it finishes on its first update.
        float duration = type != null ? type.Duration : 0;

        particleTracker.Age = newAge;

        //this particle has completed the journey
        if (newAge >= duration)
        {
            //If the effect is a sprite renderer, we will turn it off

            SpriteRenderer sr = particleTracker.Effect == null ? null : particleTracker.Effect.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.enabled = false;
            }

            if (!string.IsNullOrEmpty(type.SourceEndTrigger) && particleTracker.Source != null)
            {
                AnimationTrigger trigger = particleTracker.Source.GetComponent<AnimationTrigger>();
                if (trigger != null)
                {
                    trigger.TriggerAnimationEvent(type.SourceEndTrigger);
                }
            }

            if (particleTracker.TransitionObject.EndEvent != null)
            {
                particleTracker.TransitionObject.EndEvent.Invoke();
            }

            //Finalize effect
            if (particleTracker.Effect != null && particleTracker.PathData != null)
            {
                // The effect is snapped to the exact target, since the last frame's progress stops
                // short of 1.
                particleTracker.Effect.transform.position = particleTracker.PathData.TargetPos;
            }
            if (particleTracker.Particles)
            {
                particleTracker.Particles.Stop();
            }
            m_ActiveParticles.Remove(particleTracker);
            m_InactiveParticles.Add(particleTracker);
        }
        else
        {
            //where are we on the path
            float progress = newAge / duration;

            //move the particles along such that it goes from the source to the target object.
            if (particleTracker.PathData != null && particleTracker.Effect != null)
            {
                Vector3 pos = particleTracker.PathData.GetPosition(progress);
                particleTracker.Effect.transform.position = pos;
            }
        }
    }

    /// <summary>
    /// Clear out all the remaining particles
    /// </summary>
    public void Dispose()
    {
        foreach (ParticleTracker pt in m_ActiveParticles)
        {
            GameObject.Destroy(pt.Effect);
        }
        m_ActiveParticles.Clear();
        foreach (ParticleTracker pt in m_InactiveParticles)
        {
            GameObject.Destroy(pt.Effect);
        }
        m_InactiveParticles.Clear();
    }

    /// <summary>
    /// Set the target of a given effect path
    /// </summary>
    /// <param name="pathIndex"></param>
    /// <param name="target"></param>
    /// <returns>If failed to locate the effect at the given index or has no data, fail sadly</returns>
    public bool SetPathTarget(int pathIndex, GameObject target)
    {
        // An out-of-range index returns false and leaves every path unchanged.
        if(m_paths == null || m_paths.Count == 0 || pathIndex < 0 || m_paths.Count <= pathIndex)
        {
            return false;
        }
        m_paths[pathIndex].Path.Target = target;
        return true;
    }

    /// <summary>
    /// Sets the camera used to convert from screen to world space
    /// </summary>
    /// <param name="particleCamera"></param>
    public void SetParticleCamera(Camera particleCamera)
    {
        m_particleCamera = particleCamera;
    }

    /// <summary>
    /// If we have active particles or not
    /// </summary>
    /// <returns></returns>
    public bool AnyActiveParticles()
    {
        return m_ActiveParticles != null && m_ActiveParticles.Count > 0;
    }
}
