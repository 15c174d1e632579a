/*
 * Spawns particle prefabs looked up by EffectType, either as one-off effects on the board or as
 * MovingParticle records that fly between the board and overlay UI targets such as objective
 * buckets, step buckets and the moves counter. Spawn methods convert their endpoints into
 * particle-camera space (screen points through m_particleCamera, UI objects through their canvas
 * camera), pick a travel time from distance plus a random extra, clone the prefab through
 * SpawnMovingParticle, then tint and size it. Each frame Update moves every MovingParticle along a
 * curved arc with a scale lerp, fires its target's animator trigger on arrival, and destroys it
 * once its particle system has died. The moving list is created in Start, so moving particles can
 * only be spawned after Start has run. Buckets must be registered through SetObjectiveBucket and
 * SetStepBucket before particles aim at them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;
using BRIBERO;
using Zenject;

/// <summary>
/// Spawns particle effects on the board and moves particles from one place to another on the overlay.
/// This class stores the source camera (board), the moving particles list (overlay) and the reference particle systems.
/// </summary>
public class ParticleEffectManager : BaseBehavior
{
    /// <summary>
    /// Keys of m_referenceParticles; each value names the prefab spawned for that effect.
    /// </summary>
    public enum EffectType
    {
        None,
        Score,
        TileDestroy,
        HBombDestroy,
        VBombDestroy,
        CBombDestroy,
        DestroyedByBomb,
        CreateHBomb,
        CreateVBomb,
        CreateCBomb,
        HBombTrail,
        VBombTrail,
        CBombNuke,
        FullBoardRemove,
        ObjectiveScore,
        CreateXBomb,
        XBombDestroy,
        HBombIdle,
        VBombIdle,
        XBombIdle,
        CBombIdle,
        ScoreHitsObject,
        ObjectiveComplete,
        Hint,
        Fans,
        BombThreatExplodes,
        BombThreatRemoved,
        DropBlockRemoved,
        BoardEdgeFront,
        BombThreatFuse,
    };

    /// <summary>
    /// Selects which branch ApplyTintToSystem takes when colouring a spawned effect.
    /// </summary>
    public enum TintMethod
    {
        None,
        StartColourRoot,
        StartColourRecurse,
        TrailColours
    }
    [Serializable]
    public class EffectData
    {
        public GameObject m_gameObject;             //What game object will we spawn?
        /// <summary>
        /// Read by ApplyTintToSystem to decide whether the colour goes to start colours,
        /// recursively to children, to a trail material, or nowhere.
        /// </summary>
        public TintMethod m_tintingMethod;
    };

    /// <summary>
    /// Per-flight state that Update reads and advances; spawn methods fill it, then adjust scale,
    /// mid offset and end animation before the next frame.
    /// </summary>
    public class MovingParticle
    {
        public GameObject m_particleSystem;
        public Vector3 m_startPos;
        /// <summary>
        /// Sideways bulge of the path, added in full at the curve's midpoint and fading to nothing
        /// at both ends.
        /// </summary>
        public Vector3 m_midOffset;
        public Vector3 m_endPos;
        public Vector3 m_startScale;
        public Vector3 m_endScale;
        /// <summary>
        /// Seconds of travel; once the elapsed time reaches this, the flight ends.
        /// </summary>
        public float m_totalTime;
        public float m_timeNow;
        //Trigger the following call at the end of the particle when we remove it.
        public Animator m_endTargetAnimator;
        public int m_endTargetAnimHash;
        /// <summary>
        /// Keeps the end trigger from firing again on later frames while a stopped system is still
        /// fading out.
        /// </summary>
        public bool m_animTriggered;
    };

    [Inject]
    Match3Objectives m_match3Objectives;

    public Camera m_particleCamera;
    public Camera m_match3ParticleCamera;
    public GameObject m_nonObjectiveBucket;
    public GameObject m_movesCounterObject;

    public Color[] m_tileColours;

    [SerializeField]
    public Dictionary<EffectType, EffectData> m_referenceParticles;
    /// <summary>
    /// Transparent white, returned by GetTileColour for colour indices outside m_tileColours.
    /// </summary>
    Color m_invalidColour = new Color(1.0f, 1.0f, 1.0f, 0.0f);

    List<MovingParticle> m_movingParticles;
    /// <summary>
    /// Only a starting capacity; the list grows beyond it as needed.
    /// </summary>
    public int m_initialMovingParticleListSize = 64;

    public BoardLifeParameters m_boardLifeParameters;
    public float m_scoreParticleEndScale = 0.5f;
    public float m_stepParticleStartScale = 20.0f;
    public float m_stepParticleEndScale = 20.0f;

    /// <summary>
    /// Indexed by colour ID in ScoreParticle and by objective ID in StepParticle; ten slots, and
    /// the setters ignore indices outside 0..9.
    /// </summary>
    GameObject[] m_objectiveBuckets = new GameObject[10];
    /// <summary>
    /// Parallel to m_objectiveBuckets; a slot stays empty when its bucket has no Animator, so no
    /// pulse fires for it.
    /// </summary>
    Animator[] m_objectiveBucketAnimators = new Animator[10];
    GameObject[] m_stepBuckets = new GameObject[10];

    /// <summary>
    /// Trigger hash passed to SetEndTargetAnimation so an objective bucket pulses when a score
    /// particle lands in it.
    /// </summary>
    int m_pulseAnimHash = Animator.StringToHash("FillingPulse");

    void Start()
    {
        // Must run before any moving particle is spawned, since SpawnMovingParticle and Update
        // both use this list.
        m_movingParticles = new List<MovingParticle>(m_initialMovingParticleListSize);

        

    }

    public void SetObjectiveBucket(int index, GameObject bucket)
    {
        if(index >= 0 && index < m_objectiveBuckets.Length)
        {
            m_objectiveBuckets[index] = bucket;
            if(bucket != null)
            {
                Animator l_animator = bucket.GetComponent<Animator>();
                if(l_animator != null)
                {
                    m_objectiveBucketAnimators[index] = l_animator;
                }
            }
        }
    }

    public GameObject GetObjectiveBucket(int index)
    {
        if( index >= 0 && index < m_objectiveBuckets.Length )
        {
            return m_objectiveBuckets[ index ];
        }
        return null;
    }

    public void SetStepBucket( int index, GameObject bucket )
    {
        if( index >= 0 && index < m_stepBuckets.Length )
        {
            m_stepBuckets[ index ] = bucket;
        }
    }

    void Update()
    {
        // A copy is walked, since finished particles are removed from the list inside the loop.
        new List<MovingParticle>(m_movingParticles).ForEach(particle =>
        {
            // Time comes from the BRIBERO time singleton rather than UnityEngine.Time, so movement
            // follows whatever scaling that service applies.
            particle.m_timeNow += BRIBERO.Singleton<BRIBERO.Time>.Instance.DeltaTime;
            // Finishing takes several frames. The first hides the sprite, fires the end trigger
            // and, if the system is still playing, snaps it to the end and stops it. Later frames
            // keep the particle until its system is no longer alive. An object with no
            // ParticleSystem is destroyed at once. A total time of zero or less lands here on the
            // first frame, so the division below never sees it.
            if( particle.m_timeNow >= particle.m_totalTime )
            {
                // Particle burst has finished
                SpriteRenderer l_rend = particle.m_particleSystem.GetComponent<SpriteRenderer>();
                // The sprite is hidden on arrival even though the object may live on while its
                // particles fade.
                if(l_rend != null )
                {
                    l_rend.enabled = false;
                }
                
                if(!particle.m_animTriggered && particle.m_endTargetAnimator != null)
                {
                    particle.m_endTargetAnimator.SetTrigger(particle.m_endTargetAnimHash);
                    particle.m_animTriggered = true;
                }
                bool l_destroy = false;
                ParticleSystem l_system = particle.m_particleSystem.GetComponent<ParticleSystem>();
                if( l_system)
                {
                    // A system that has stopped but still has live particles stays in the list,
                    // and this check repeats each frame until it dies.
                    if(l_system.isPlaying)
                    {
                        particle.m_particleSystem.transform.position = particle.m_endPos;
                        l_system.Stop();
                    }
                    else if(!l_system.IsAlive())
                    {
                        l_destroy = true;
                    }

                }
                else
                {
                    l_destroy = true;
                }

                if(l_destroy)
                {
                    Destroy(particle.m_particleSystem);
                    m_movingParticles.Remove(particle);
                }
                
            }
            else
            {
                // Fraction of the travel done, below 1 here because the finished case is handled
                // above; the curve reshapes it into the eased position.
                float l_linear = particle.m_timeNow / particle.m_totalTime;
                float l_lerpVal = m_boardLifeParameters.m_curveParticlePositionLerp.Evaluate(l_linear);

                Vector3 l_posLerp = Vector3.Lerp(particle.m_startPos, particle.m_endPos, l_lerpVal);
                // Maps the eased value from 0..1 to -1..1 and squares it, so 1 minus the square is
                // a parabola: 0 at both ends and 1 at the middle. For 0.25 the value is -0.5 and
                // the square is 0.25, so 75% of m_midOffset is added. Vector3.Lerp clamps its t
                // but this term does not, so a curve value above 1 or below 0 pushes the offset
                // the other way.
                float l_offsetVal = (l_lerpVal - 0.5f) * 2.0f;
                float l_offsetLerp = l_offsetVal * l_offsetVal;
                l_posLerp += particle.m_midOffset * (1.0f - l_offsetLerp);

                particle.m_particleSystem.transform.position = l_posLerp; 
                // Scale follows the same eased value as position, so a particle reaches its end
                // scale exactly when it arrives.
                particle.m_particleSystem.transform.localScale = Vector3.Lerp(particle.m_startScale, particle.m_endScale, l_lerpVal);
            }
            

        });
    }
    /// <summary>
    /// Returns null when the prefab is missing. Otherwise the clone starts at from with unit scale
    /// and no mid offset and is already registered, so callers only overwrite fields before the
    /// next Update.
    /// </summary>
    private MovingParticle SpawnMovingParticle(GameObject particleSystem, Vector3 from, Vector3 to, float time)
    {
        MovingParticle l_particle = null;

        if (particleSystem)
        {
             
            l_particle = new MovingParticle();
            l_particle.m_particleSystem = Instantiate(particleSystem, from, Quaternion.identity);
            l_particle.m_startPos = from;
            l_particle.m_endPos = to;
            l_particle.m_midOffset = Vector3.zero;
            l_particle.m_totalTime = time;
            l_particle.m_timeNow = 0;
            // Instantiate copies the prefab's active state, so the clone is switched on here.
            l_particle.m_particleSystem.gameObject.SetActive(true);
            l_particle.m_startScale = new Vector3(1.0f,1.0f,1.0f);
            l_particle.m_endScale = l_particle.m_startScale;
            m_movingParticles.Add(l_particle);
            
        }

        return l_particle;
    }

    /// <summary>
    /// Takes effect on the next Update, which reads the offset every frame.
    /// </summary>
    public void SetMidOffset( MovingParticle particle, Vector3 midOffset )
    {
        particle.m_midOffset = midOffset;
    }

    /// <summary>
    /// Resets the triggered flag so the given trigger fires once when the particle finishes; with a
    /// null animator nothing fires.
    /// </summary>
    public void SetEndTargetAnimation( MovingParticle particle, Animator anim, int animHash )
    {
        particle.m_endTargetAnimator = anim;
        particle.m_endTargetAnimHash = animHash;
        particle.m_animTriggered = false;
    }

    /// <summary>
    /// Any index outside the array, negative ones included, yields m_invalidColour instead of
    /// throwing.
    /// </summary>
    public Color GetTileColour(int colourIndex)
    {
        if (colourIndex < 0 || colourIndex >= m_tileColours.Length)
        {
            return m_invalidColour;
        }

        return m_tileColours[colourIndex];
    }


   

    //Apply tint to the system passed, possibly recursing through children if necessary.
    private void SetSystemStartColour( GameObject system, Color colour, bool recurseChildren )
    {
        if( system != null )
        {
            ParticleSystem l_particleSys = system.GetComponent<ParticleSystem>();
            if(l_particleSys != null)
            {
                
                // Only RGB comes from the tint; the system keeps its own start alpha, so a
                // translucent effect stays translucent.
                Color l_particlecol = new Color(colour.r,colour.g,colour.b,l_particleSys.startColor.a);
                l_particleSys.startColor = l_particlecol;
                
                // Recursion only passes through objects that have a ParticleSystem, so children
                // beneath an object without one are not tinted.
                if(recurseChildren && system.transform.childCount > 0)
                {
                    for (int i = 0; i < system.transform.childCount; ++i)
                    {
                        SetSystemStartColour(system.transform.GetChild(i).gameObject, colour, true);
                    }
                }
            }
        }
    }

    private void SetSystemTrailColour( GameObject system, Color colour )
    {
        if (system != null)
        {
            TrailRenderer l_trail = system.GetComponent<TrailRenderer>();
            if(l_trail != null)
            {
                // Reading material gives this renderer its own material instance, so the tint
                // doesn't spread to other trails sharing the material.
                l_trail.material.color = colour;
            }
        }
    }

    /// <summary>
    /// A TintMethod of None leaves the prefab's colours as authored.
    /// </summary>
    void ApplyTintToSystem( GameObject particleSystem, Color colour, EffectData effectData )
    {
        
        switch( effectData.m_tintingMethod )
        {
            case TintMethod.None:
                break;
            case TintMethod.StartColourRoot:
                SetSystemStartColour(particleSystem, colour, false);
                break;
            case TintMethod.StartColourRecurse:
                SetSystemStartColour(particleSystem, colour, true);
                break;
            case TintMethod.TrailColours:
                SetSystemTrailColour(particleSystem,colour);
                break;

        }
    }

    /// <summary>
    /// UI objects go from the canvas camera to the screen and then into m_particleCamera's world,
    /// with screen depth used as the distance from the particle camera. Plain objects return their
    /// world position unconverted. Null, or a UI object without a Graphic or canvas, gives the
    /// origin. Callers copy one endpoint's z to the other so the flight stays in one plane.
    /// </summary>
    Vector3 OverlaySpaceToParticleSpace(GameObject targetObject)
    {
        if(targetObject == null)
        {
            return new Vector3(0.0f,0.0f,0.0f);
        }
        
        RectTransform l_rectTransform = targetObject.GetComponent<RectTransform>();
        if(l_rectTransform != null)
        {
            Vector3 l_targetScreenPos = l_rectTransform.transform.position;
            Graphic l_graphic = targetObject.GetComponent<Graphic>();
            if(l_graphic == null)
            {
                return new Vector3(0.0f,0.0f,0.0f);
            }
            Canvas l_canvas = l_graphic.canvas;
            if(l_canvas == null)
            {
                return new Vector3(0.0f,0.0f,0.0f);
            }
            Camera l_canvasCamera = l_canvas.worldCamera;
            Vector3 l_worldPosFromRect = l_canvasCamera.WorldToScreenPoint(l_targetScreenPos);
            Vector3 l_particleSpace = m_particleCamera.ScreenToWorldPoint(l_worldPosFromRect);

            return l_particleSpace;
        }

        return targetObject.transform.position;
    }

    /// <summary>
    /// ScreenToWorldPoint uses the screen point's z as the distance, then the spawn z is flattened
    /// to 0. The object is parented to the scene root keeping its world pose. The returned
    /// ParticleSystem is null if the prefab has none, though the object is still spawned.
    /// effectType must be a key of m_referenceParticles, or the indexer throws.
    /// </summary>
    public ParticleSystem OutsideBoardParticle( Vector3 screenPos, EffectType effectType )
    {
        
        EffectData l_effect = m_referenceParticles[effectType];

        if(l_effect.m_gameObject != null)
        {
            Vector3 l_spawnPos = m_particleCamera.ScreenToWorldPoint(screenPos);
            l_spawnPos.z = 0.0f;
            
            GameObject l_spawnedParticle = Instantiate<GameObject>(l_effect.m_gameObject, l_spawnPos, Quaternion.identity);
            l_spawnedParticle.transform.SetParent(base.transform.root, true);
            l_spawnedParticle.SetActive(true);
            
            return l_spawnedParticle.GetComponent<ParticleSystem>();
        }

        return null;
    }

    /// <summary>
    /// Flies a tile's sprite from a board screen point into the bucket for its colour.
    /// </summary>
    public MovingParticle ScoreParticle(Vector3 screenFrom, Color colour, int colorID, SpriteRenderer tileRenderer, Sprite tileSprite)
    {
        int l_colorIndex = colorID;

        Match3Objectives.ObjectiveList l_objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];

        //First of all, we need to find where the target end position is.
        //If it's an objective with an available slot etc.
        //This needs to be converted into the final particle space, so we'll do it now.
        Vector3 l_fromWorldSpace = m_particleCamera.ScreenToWorldPoint(screenFrom);

        MovingParticle l_particle = null;
        EffectData l_effect = m_referenceParticles[EffectType.Score];
        
        l_effect = m_referenceParticles[EffectType.ObjectiveScore];

        GameObject l_targetBucket;
        
        Animator l_targetAnimator = null;
        // A colour ID in 0..9 must have a registered bucket, or no particle is made. Any other ID,
        // such as -1, goes to m_nonObjectiveBucket with no animator, so nothing pulses on arrival.
        if(l_colorIndex >= 0 && l_colorIndex < m_objectiveBuckets.Length)
        {
            l_targetBucket = m_objectiveBuckets[l_colorIndex];
            l_targetAnimator = m_objectiveBucketAnimators[l_colorIndex];
            if(!l_targetBucket)
            {
                return null;
            }
        }
        else
        {
            l_targetBucket = m_nonObjectiveBucket;
        }

        //Where's the target screen pos?
        Vector3 l_targetPos = OverlaySpaceToParticleSpace(l_targetBucket);
        // The start takes the target's depth so the distance and the flight cover only the
        // on-screen gap.
        l_fromWorldSpace.z = l_targetPos.z;
        //Spawn the target
        float l_travelDistance = ( Vector3.Distance(l_fromWorldSpace,l_targetPos) * m_boardLifeParameters.m_scoreParticleTravelDistanceToTime ) + UnityEngine.Random.Range(0.0f,m_boardLifeParameters.m_scoreParticleTraveTimeRandomMax);
        l_particle = SpawnMovingParticle(l_effect.m_gameObject, l_fromWorldSpace, l_targetPos, l_travelDistance);
        SetMidOffset(l_particle, m_boardLifeParameters.m_scoreParticleMidOffset);

        // Objective buckets pulse when the particle finishes; in the non-objective case the
        // animator is null.
        SetEndTargetAnimation(l_particle,l_targetAnimator,m_pulseAnimHash);

        if(l_particle != null)
        {
            //Set size 

            ApplyTintToSystem(l_particle.m_particleSystem, colour, l_effect);
            SpriteRenderer l_particleRend = l_particle.m_particleSystem.GetComponent<SpriteRenderer>();
            if(l_particleRend != null)
            {
                //Particle SRs exist entirely in the m_particleCamera but the change in scale between the two isn't accounted for
                //Place a point approx. 1 match-3 unit away from the SR
                Vector3 l_match3Transform = m_match3ParticleCamera.transform.position;
                // Projecting two points one match-3 unit apart through both cameras measures how
                // large one board unit looks in particle space. If it spans 0.5 particle units and
                // the tile's lossy x scale is 2, the particle starts at scale 1 and shrinks to 1 ×
                // m_scoreParticleEndScale.
                l_match3Transform.z += 100.0f;
                Vector3 l_match3TransformInParticleSpace = m_match3ParticleCamera.WorldToScreenPoint(l_match3Transform);
                Vector3 l_particleTransform = m_particleCamera.ScreenToWorldPoint(l_match3TransformInParticleSpace); 
                //Now move one unit along x and repeat the process
                l_match3Transform.x += 1.0f;
                Vector3 l_match3TransformInParticleSpace2 = m_match3ParticleCamera.WorldToScreenPoint(l_match3Transform);
                Vector3 l_particleTransform2 = m_particleCamera.ScreenToWorldPoint(l_match3TransformInParticleSpace2);
                //The difference here accounts for the change between the systems, scaled by the current tile scale
                float l_oldScale = l_particleTransform2.x - l_particleTransform.x;
                // tileRenderer is dereferenced whenever the prefab has a SpriteRenderer, so it
                // must not be null then.
                float l_finalScale = tileRenderer.transform.lossyScale.x * l_oldScale;
                Vector3 l_finalScaleVector = new Vector3(l_finalScale,l_finalScale,l_finalScale) ;           

			    l_particle.m_startScale = l_finalScaleVector;
			    l_particle.m_endScale = l_finalScaleVector * m_scoreParticleEndScale; 


                // The sprite becomes the matched tile's, so the tile itself appears to fly.
                l_particleRend.sprite = tileSprite;
                l_particleRend.transform.localScale = l_finalScaleVector;

            }
        }

        return l_particle;
        
    }


    /// <summary>
    /// Flies a tile sprite from an objective bucket to a step bucket, both UI objects. objectiveID
    /// and stepID index the ten-slot arrays with no range check, so they must be 0..9; an empty
    /// slot gives the origin for that endpoint.
    /// </summary>
    public MovingParticle StepParticle(int objectiveID, int stepID, Color colour, Sprite tileSprite, int tileIndex )
    {
        MovingParticle l_particle = null;
        EffectData l_effect = m_referenceParticles[EffectType.ObjectiveScore];

        GameObject l_fromObject = m_objectiveBuckets[objectiveID];
        GameObject l_toObject = m_stepBuckets[stepID];

        Vector3 l_from = OverlaySpaceToParticleSpace(l_fromObject);
        Vector3 l_to = OverlaySpaceToParticleSpace(l_toObject);

        l_to.z = l_from.z;

        float l_travelDistance = ( Vector3.Distance(l_from,l_to) * m_boardLifeParameters.m_stepParticleTravelDistanceToTime ) + UnityEngine.Random.Range(0.0f,m_boardLifeParameters.m_stepParticleTraveTimeRandomMax);
        l_particle = SpawnMovingParticle(l_effect.m_gameObject, l_from, l_to, 1.0f);
        // The offset grows with tileIndex, spreading out particles launched together: index 2 adds
        // twice m_fansParticleMidOffsetPerIndex to the base offset.
        SetMidOffset( l_particle, m_boardLifeParameters.m_stepParticleMidOffset + ( m_boardLifeParameters.m_fansParticleMidOffsetPerIndex * tileIndex ) );

        if(l_particle != null)
        {
            ApplyTintToSystem(l_particle.m_particleSystem, colour, l_effect);
            SpriteRenderer l_particleRend = l_particle.m_particleSystem.GetComponent<SpriteRenderer>();
            if(l_particleRend != null)
            {

                Vector3 l_unitScaleVector = new Vector3(1.0f,1.0f,1.0f) ;
                // Scales come from fixed fields rather than from a tile, unlike ScoreParticle.
                l_particle.m_startScale = l_unitScaleVector * m_stepParticleStartScale;
			    l_particle.m_endScale = l_unitScaleVector * m_stepParticleEndScale;


                l_particleRend.transform.localScale = l_particle.m_startScale;
                l_particleRend.sprite = tileSprite;
            }
        }

        return l_particle;
    }

    /// <summary>
    /// Starts from a screen point; both ends are flattened to z 0 before the shared setup.
    /// </summary>
    public MovingParticle FansParticle(Vector3 screenFrom, GameObject fansTarget, float time, int tileIndex)
    {
        Vector3 l_worldFrom = m_particleCamera.ScreenToWorldPoint(screenFrom);
        Vector3 l_worldTo = OverlaySpaceToParticleSpace(fansTarget);

        l_worldFrom.z = l_worldTo.z = 0.0f;
        
        return FansParticleCommon(l_worldFrom,l_worldTo,time,tileIndex);
    }

    /// <summary>
    /// Both ends are UI or scene objects; the shared setup then gives the target the start's depth.
    /// </summary>
    public MovingParticle FansParticle(GameObject fansFrom, GameObject fansTarget, float time, int tileIndex)
    {
        Vector3 l_worldFrom = OverlaySpaceToParticleSpace(fansFrom);
        Vector3 l_worldTo = OverlaySpaceToParticleSpace(fansTarget);

        return FansParticleCommon(l_worldFrom,l_worldTo,time,tileIndex);
    }

    /// <summary>
    /// Uses the Fans prefab with no tint and keeps its own sprite. Only scale and arc are set, with
    /// the same per-index spread as StepParticle.
    /// </summary>
    MovingParticle FansParticleCommon(Vector3 worldFrom, Vector3 worldTo, float time, int tileIndex)
    {
        MovingParticle l_particle = null;
        EffectData l_effect = m_referenceParticles[EffectType.Fans];

        worldTo.z = worldFrom.z;

        float l_travelDistance = ( Vector3.Distance(worldFrom,worldTo) * m_boardLifeParameters.m_fansParticleTravelDistanceToTime ) + UnityEngine.Random.Range(0.0f,m_boardLifeParameters.m_fansParticleTraveTimeRandomMax);
        l_particle = SpawnMovingParticle(l_effect.m_gameObject, worldFrom, worldTo, l_travelDistance);
        SetMidOffset(l_particle, m_boardLifeParameters.m_fansParticleMidOffset + ( m_boardLifeParameters.m_fansParticleMidOffsetPerIndex * tileIndex ) );

        if(l_particle != null)
        {
            SpriteRenderer l_particleRend = l_particle.m_particleSystem.GetComponent<SpriteRenderer>();
            if(l_particleRend != null)
            {

                Vector3 l_unitScaleVector = new Vector3(1.0f,1.0f,1.0f) ;
                l_particle.m_startScale = l_unitScaleVector * m_stepParticleStartScale;
			    l_particle.m_endScale = l_unitScaleVector * m_stepParticleEndScale;


                l_particleRend.transform.localScale = l_particle.m_startScale;
                
            }
        }

        return l_particle;
    }

    /// <summary>
    /// A start scale factor of 1 keeps the particle at full tile size for its whole flight.
    /// </summary>
    public MovingParticle DressBombParticle(GameObject sourceObject, Vector3 screenTo, Color colour, int colorID, SpriteRenderer tileRenderer, Sprite tileSprite)
    {
        return BombParticle( sourceObject, screenTo, colour, colorID, tileRenderer, tileSprite, 1.0f );
    }

    /// <summary>
    /// Launches from the moves counter and grows from m_scoreParticleEndScale of tile size to full
    /// size on landing.
    /// </summary>
    public MovingParticle EndBombParticle(Vector3 screenTo, Color colour, int colorID, SpriteRenderer tileRenderer, Sprite tileSprite)
    {
        GameObject targetObject = m_movesCounterObject;

        return BombParticle(targetObject, screenTo, colour, colorID, tileRenderer, tileSprite, m_scoreParticleEndScale);
    }

    /// <summary>
    /// Reverse of ScoreParticle: flies from an overlay object down to a board screen point, and a
    /// null source starts the flight at the world origin. End scale is the full tile size and start
    /// scale is that times startScale, so with startScale 0.5 and a tile size of 1 the particle
    /// grows from 0.5 to 1. No end animation is set.
    /// </summary>
    public MovingParticle BombParticle(GameObject sourceObject, Vector3 screenTo, Color colour, int colorID, SpriteRenderer tileRenderer, Sprite tileSprite, float startScale)
    {
        int l_colorIndex = colorID;

       

        //First of all, we need to find where the target end position is.
        //This needs to be converted into the final particle space, so we'll do it now.
        Vector3 l_toWorldSpace = m_particleCamera.ScreenToWorldPoint(screenTo);
        
        MovingParticle l_particle = null;
        EffectData l_effect = m_referenceParticles[EffectType.ObjectiveScore];
        l_effect = m_referenceParticles[EffectType.ObjectiveScore];
		
        //Where's the source screen pos?
        Vector3 l_fromPos = sourceObject == null ? Vector3.zero : OverlaySpaceToParticleSpace(sourceObject);

        //Spawn the particle
        l_toWorldSpace.z = l_fromPos.z;
        float l_travelDistance = ( Vector3.Distance(l_fromPos,l_toWorldSpace) * m_boardLifeParameters.m_scoreParticleTravelDistanceToTime ) + UnityEngine.Random.Range(0.0f,m_boardLifeParameters.m_scoreParticleTraveTimeRandomMax);
        l_particle = SpawnMovingParticle(l_effect.m_gameObject, l_fromPos, l_toWorldSpace, l_travelDistance);
        SetMidOffset(l_particle, m_boardLifeParameters.m_scoreParticleMidOffset);

        
        
        if(l_particle != null)
        {
            //Set size 
            
            
            ApplyTintToSystem(l_particle.m_particleSystem, colour, l_effect);
            SpriteRenderer l_particleRend = l_particle.m_particleSystem.GetComponent<SpriteRenderer>();
            if(l_particleRend != null)
            {
                //Particle SRs exist entirely in the m_particleCamera but the change in scale between the two isn't accounted for
                //Place a point approx. 1 match-3 unit away from the SR
                Vector3 l_match3Transform = m_match3ParticleCamera.transform.position;
                l_match3Transform.z += 100.0f;
                Vector3 l_match3TransformInParticleSpace = m_match3ParticleCamera.WorldToScreenPoint(l_match3Transform);
                Vector3 l_particleTransform = m_particleCamera.ScreenToWorldPoint(l_match3TransformInParticleSpace); 
                //Now move one unit along x and repeat the process
                l_match3Transform.x += 1.0f;
                Vector3 l_match3TransformInParticleSpace2 = m_match3ParticleCamera.WorldToScreenPoint(l_match3Transform);
                Vector3 l_particleTransform2 = m_particleCamera.ScreenToWorldPoint(l_match3TransformInParticleSpace2);
                //The difference here accounts for the change between the systems, scaled by the current tile scale
                float l_oldScale = l_particleTransform2.x - l_particleTransform.x;
                float l_finalScale = tileRenderer.transform.lossyScale.x * l_oldScale;
                Vector3 l_finalScaleVector = new Vector3(l_finalScale,l_finalScale,l_finalScale) ;           

                l_particle.m_endScale = l_finalScaleVector;
			    l_particle.m_startScale = l_finalScaleVector * startScale; 


                l_particleRend.sprite = tileSprite;
                l_particleRend.transform.localScale = l_particle.m_startScale;
            }
            
        }

        return l_particle;
    }


    // Particle is spawned on top of the board
    public GameObject TileEffect(EffectType type, Vector3 match3Pos, Color colour, GameObject tile)
    {
        // Unlike the other spawners, a missing type returns null instead of throwing.
        if(!m_referenceParticles.ContainsKey(type))
        {
            return null;
        }

        EffectData l_effect = m_referenceParticles[type];

        if(l_effect.m_gameObject != null)
        {
            GameObject l_spawnedParticle = Instantiate<GameObject>(l_effect.m_gameObject, match3Pos, Quaternion.identity);
			// Parenting with worldPositionStays true keeps the spawn position on the board.
			l_spawnedParticle.transform.SetParent(base.transform.root, true);
			l_spawnedParticle.SetActive(true);
            // Effects that belong to a tile (idle bombs, hint, fuse) move under it so they follow
            // it and are destroyed with it; other types stay under the root where they were
            // spawned.
            if(tile != null && ( type == EffectType.HBombIdle || type == EffectType.CBombIdle || type == EffectType.VBombIdle 
                || type == EffectType.XBombIdle || type == EffectType.Hint || type == EffectType.BombThreatFuse ) )
            {
                l_spawnedParticle.transform.SetParent(tile.transform, true);
            }
            ApplyTintToSystem(l_spawnedParticle, colour, l_effect);
            return l_spawnedParticle;
        }

        return null;
    }

    /// <summary>
    /// The board-space endpoints are used as given, with no camera conversion. With no mid offset
    /// or scale set, the flight is a straight eased line at unit scale. type must be a key of
    /// m_referenceParticles.
    /// </summary>
    public MovingParticle MovingTileEffect(EffectType type, Vector3 match3PosFrom, Vector3 match3PosTo, float time, Color colour)
    {
        EffectData l_effect = m_referenceParticles[type];
        MovingParticle l_spawnedParticle = null;
        if (l_effect.m_gameObject != null)
        {
            l_spawnedParticle = SpawnMovingParticle(l_effect.m_gameObject, match3PosFrom, match3PosTo, time);
            if(l_spawnedParticle != null)
            {
                ApplyTintToSystem(l_spawnedParticle.m_particleSystem, colour, l_effect);
            }
            
        }

        return l_spawnedParticle;
    }

}
