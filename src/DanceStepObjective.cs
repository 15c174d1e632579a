/*
 * Drives a single dance-step tile. InitialPopulate sets its lock, sprites, colours and text from a
 * step objective. Matched is called when a matching move sends particles to the tile, and Arrived,
 * run at once or after the particle flight time, applies the result. Tiles with a happiness slider
 * build happiness per match, scaled by the player's level in that dance, and complete at 1; tiles
 * without a slider complete on their first arrival. Completion raises UnityEvents by core loop and
 * can unlock the next tile in a rehearsal chain, and every arrival makes the CoreTopPanelScript
 * recheck stars, while Update eases the slider toward Happiness each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;



    public class DanceStepObjective : MonoBehaviour
    {
        public GameObject m_visibleObject;
        public Text m_descriptionText;
        public Text m_countText;
        public Image m_objectiveImage;
        public Image m_objectiveImageCompleted;
        public Image m_completeTick;
        public Image m_judgeImage;

        public Image m_imageToTint;

        [SerializeField]
        private Animator m_happyAnim;

        [SerializeField]
        private Animator m_tileAnim;

        /// <summary>
        /// Objects hidden by PrepareForShowReplay; null entries are skipped.
        /// </summary>
        public List<GameObject> m_disableInReplay;
    
        public UnityEvent m_increasedEvent;
        public UnityEvent m_completedEvent;
        public UnityEvent m_rehearsalCompletedEvent;

        public UnityEvent m_rehearsalUnlockedEvent;

        [HideInInspector]
        public Sprite m_objectiveSprite;
        public Sprite m_objectiveSpriteCompleted;

        [SerializeField]
        private Slider m_happinessSlider;

        public ObjectiveColours m_objectiveColours;
        private PlayerInventory m_playerInventory;

        [Space(10)]
        public ObjectiveImages m_images;
        public ObjectiveImages m_imagesCompleted;
        public JudgeImages m_judgeImages;
        public DanceMoveImages m_danceImages;

        /// <summary>
        /// Set only through SetObjectivePool, which happens in FullDanceShow. When present, a
        /// partly filled tile switches to a random step from this list after each match.
        /// </summary>
        List<Match3Objectives.StepObjective> m_objectivePool;

        private CoreTopPanelScript m_topPanelScript;
        private SundayShowParameters m_sundayShowParameters;

        int m_starObjectiveIndex;

        [SerializeField]
        GameObject m_lockObject;

        private ParticleEffectManager m_particleEffectManager;
        
        public bool ImmediateCompleted { get; set; }
        public bool Completed { get; set; }

        public Match3Objectives.StepObjective Objective { get; set; }
        public float Happiness { get; set; }
        /// <summary>
        /// Next tile in a rehearsal chain. When this tile completes in FullDanceTraining, the next
        /// tile is unlocked with animation.
        /// </summary>
        public DanceStepObjective NextDanceStepObjective { get; set; }
        public bool Unlocked { get; private set; }

        /// <summary>
        /// SundayShowParameters is found by object name. GetIncreasedHappiness reads it, so an
        /// object with that name and component must exist before any slider tile is matched.
        /// </summary>
        void Start()
        {
            if (m_happinessSlider != null)
            {
                m_happinessSlider.value = 0.0f;
            }

            m_sundayShowParameters = GameObject.Find("SundayShowParameters").GetComponent<SundayShowParameters>();

            m_particleEffectManager = GameObject.FindObjectOfType<ParticleEffectManager>();
        }
        /// <summary>
        /// The animated path only raises m_rehearsalUnlockedEvent and does not hide m_lockObject
        /// here. The instant path hides the lock directly. Both paths set Unlocked.
        /// </summary>
        public void DisableLock(bool animate)
        {
            Unlocked = true;

            if (animate == true)
            {
                if (m_rehearsalUnlockedEvent != null)
                {
                    m_rehearsalUnlockedEvent.Invoke();
                }
            }
            else
            {
                if (m_lockObject != null)
                {
                    m_lockObject.SetActive(false);
                }
            }
        }
        public void InitialPopulate(Match3Objectives.StepObjective objective, PlayerInventory playerinventory, bool showProgress, int starObjectiveIndex)
        {
            m_playerInventory = playerinventory;
            m_starObjectiveIndex = starObjectiveIndex;

            // The lock is shown only in FullDanceTraining, where tiles are unlocked along the
            // NextDanceStepObjective chain.
            if (m_lockObject != null)
            {
                if (GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceTraining)
                {
                    m_lockObject.SetActive(false);
                }
                else
                {
                    m_lockObject.SetActive(true);
                }
            }
            
            Populate(objective);

            if (m_completeTick != null)
            {
                m_completeTick.gameObject.SetActive(false);
            }

            if (m_objectiveImage != null)
            {
                m_objectiveImage.gameObject.SetActive(true);
            }

            if (m_objectiveImageCompleted != null)
            {
                m_objectiveImageCompleted.gameObject.SetActive(false);
            }

            if (m_judgeImage != null && m_judgeImages != null)
            {
                // The star objective index is cast straight to JudgeImageEnum, so index 0 selects
                // the enum's first value, and the judge image lookup needs an entry for each index
                // used.
                var index = (JudgeImages.JudgeImageEnum)starObjectiveIndex;
                m_judgeImage.overrideSprite = m_judgeImages.m_judgeImages[index];

            }
            if(showProgress == false && m_happinessSlider != null)
            {
                m_happinessSlider.gameObject.SetActive(false);
            }

            // Populate has just looked up the top panel, so whenever a CoreTopPanelScript exists
            // in the scene, this tile's visible object is hidden.
            if (m_topPanelScript != null)
            {
                m_visibleObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets happiness and the slider to zero at once, skipping Update's easing, so the replay
        /// starts from empty.
        /// </summary>
        public void PrepareForShowReplay()
        {
            Happiness = 0;
            if (m_happinessSlider != null)
            {
                m_happinessSlider.value = 0;
            }

            foreach (var disableInReplay in m_disableInReplay)
            {
                if (disableInReplay != null)
                {
                    disableInReplay.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sets happiness straight to a share of total, with no clamp and no completion check;
        /// fraction 0.5 of total 0.8 gives 0.4. Update then eases the slider toward that value.
        /// </summary>
        public void SetReplaySlider(float fraction, float total)
        {
            Happiness = total * fraction;

            if (m_increasedEvent != null)
            {
                m_increasedEvent.Invoke();
            }
        }

        void Populate(Match3Objectives.StepObjective objective)
        {
            Objective = objective;
            DanceScript.MoveType moveType = objective.m_moveType;
            GameManager.CoreLoopObjectiveType objectiveType = objective.m_objectiveType;

            if (m_objectiveImage != null && m_danceImages != null)
            {
                m_objectiveSprite = m_danceImages.SafeGetImage(Objective.m_moveType);

                m_objectiveImage.overrideSprite = m_objectiveSprite;
            }

            if (m_objectiveImageCompleted != null && m_danceImages != null)
            {
                // Both sprites come from the same move lookup, so the completed image shows the
                // same move sprite as the normal one.
                m_objectiveSpriteCompleted = m_danceImages.SafeGetImage(Objective.m_moveType);
                
                m_objectiveImageCompleted.overrideSprite = m_objectiveSpriteCompleted;
            }

            if (m_topPanelScript == null)
            {
                m_topPanelScript = FindObjectOfType<CoreTopPanelScript>();
            }

            // Colour precedence is m_objectiveColours by objective type first, then the top panel
            // card colour for the move, and otherwise the visible object's existing colour.
            Color color = m_visibleObject.GetComponent<Image>().color;

            if (m_objectiveColours != null)
            {
                color = m_objectiveColours.FindColour(objectiveType);
            }
            else if (m_topPanelScript != null)
            {
                int danceMoveIndex = DanceScript.DanceMoveToDanceMoveIndex(moveType);
                color = m_topPanelScript.m_cardBackgroundColours[danceMoveIndex];              
            }

            m_visibleObject.GetComponent<Image>().color = color;

            if (m_imageToTint != null)
            {
                m_imageToTint.color = color;
            }
            
            if (m_descriptionText != null)
            {
                string moveText = DanceScript.DanceMoveToDanceMoveName(moveType);
                m_descriptionText.text = moveText;
            }
            PopulateCountText();
        }

        /// <summary>
        /// Each tile counts a single completion, shown as 0/1 or 1/1 from Completed. Unity's bool
        /// test on m_countText also skips a destroyed Text.
        /// </summary>
        void PopulateCountText()
        {
            if (m_countText)
            {
                if (Completed)
                {
                    m_countText.text = "1/1";
                }
                else
                {
                    m_countText.text = "0/1";
                }
            }
        }
        public void SetObjectivePool(List<Match3Objectives.StepObjective> objectives)
        {
            m_objectivePool = objectives;
        }

        /// <summary>
        /// Decides ImmediateCompleted before the particles land. A slider tile sets it only if this
        /// match will bring happiness to 1, which it learns by previewing GetIncreasedHappiness
        /// without storing it; a tile without a slider always sets it. The value itself changes
        /// later, in Arrived.
        /// </summary>
        public void Matched(float particleTime)
        {
            // If there is no slider, we don't need to wait for any particles to fly to to increase it.

                if (m_happinessSlider != null)
                {
                    if (Happiness < 1.0f)
                    {
                        float increasedHappiness = GetIncreasedHappiness();
                        if (increasedHappiness >= 1.0f)
                        {
                            //we need to immediately let the top bar know this objective will be completed after this round of particles hit
                            ImmediateCompleted = true;
                        }
                    }
                }
                else
                {
                    ImmediateCompleted = true;
                }
            
            // A flight time of zero applies the result at once. Otherwise a coroutine hosted by
            // the OffNodeCoroutine singleton waits particleTime seconds first.
            if (particleTime == 0)
            {
                Arrived();
            }
            else
            {
                BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(Incoming(particleTime));
            }
        }

        IEnumerator Incoming(float particleTime)
        {
            yield return new WaitForSeconds(particleTime);

           Arrived();

        }


    /// <summary>
    /// Moves the slider 10% of the remaining gap each frame. Heading for 0.5 from 0, it reads 0.05
    /// and then 0.095, so it approaches the target without jumping there, at a rate tied to frame
    /// rate.
    /// </summary>
    void Update()
        {
            if (m_happinessSlider != null)
            {
                m_happinessSlider.value += (Happiness - m_happinessSlider.value) * 0.1f;
            }
        }

        void Arrived()
        {
            // m_tileColours is indexed by the objective type's integer value, so it needs an entry
            // for every type that is used.
            m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.ObjectiveComplete, transform.position, m_particleEffectManager.m_tileColours[(int)Objective.m_objectiveType], gameObject);
            if (m_happinessSlider != null)
            {
                IncreaseHappiness();
            }
            else
            {
                // Without a slider, one arrival completes the tile. Only SingleMoveTraining and
                // FullDanceTraining raise an event, and FullDanceShow completes without one here.
                Completed = true;
                switch (GameManager.Instance.CoreLoopType)
                {
                    case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                        if (m_completedEvent != null)
                        {
                            m_completedEvent.Invoke();
                        }

                        break;

                    case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                        if (m_rehearsalCompletedEvent != null)
                        {
                            m_rehearsalCompletedEvent.Invoke();
                        }
                        if (NextDanceStepObjective != null)
                        {
                            NextDanceStepObjective.DisableLock(true);
                        }
                        break;
                }

                PopulateCountText();

                if (m_objectiveImage != null && m_objectiveImageCompleted != null)
                {
                    m_objectiveImage.gameObject.SetActive(false);
                    m_objectiveImageCompleted.gameObject.SetActive(true);
                }

            }

            // The top panel rechecks star objectives and stars after every arrival, finished or
            // not, so m_topPanelScript must have been found during Populate.
            m_topPanelScript.CheckForStarObjectives();
            m_topPanelScript.CalculateStars();
        }


        /// <summary>
        /// Does nothing once happiness has reached 1, so further matches raise no events.
        /// m_increasedEvent fires before the new value is stored.
        /// </summary>
        void IncreaseHappiness()
        {
            if (Happiness < 1.0f)
            {
                if (m_increasedEvent != null)
                {
                    m_increasedEvent.Invoke();
                }

                Happiness = GetIncreasedHappiness();

                if (Happiness >= 1.0f)
                {
                    Happiness = 1.0f;
                    Completed = true;

                    if (m_completedEvent != null)
                    {
                        m_completedEvent.Invoke();
                    }
                   
                    
                }
                else
                {
                    // An unfinished tile with a pool switches to a random step from it, which
                    // changes its sprite, colour and text. The integer Random.Range excludes its
                    // upper bound, so every index can come up, and the pool must not be empty.
                    if (m_objectivePool != null)
                    {
                        Match3Objectives.StepObjective o = m_objectivePool[UnityEngine.Random.Range(0, m_objectivePool.Count)];
                        Populate(o);
                    }
                }
            }
        }
        /// <summary>
        /// The gain per match is a lerp from the minimum to the maximum happiness, using the
        /// player's level fraction in the move's dance type. For example, level 5 of 10 with a
        /// minimum of 0.1 and a maximum of 0.3 adds 0.2, so 0.9 becomes 1.0 after clamping.
        /// </summary>
        float GetIncreasedHappiness()
        {    
            DanceScript.DanceType danceType = DanceScript.DanceMoveToDanceType(Objective.m_moveType);
            int level = FanLevelManager.Instance.GetDanceLevel(danceType);
            float frac = (float)level / (float)FanLevelManager.Instance.GetMaxLevel();

            float progress = Mathf.Lerp(m_sundayShowParameters.m_minHappinessFromMove, m_sundayShowParameters.m_maxHappinessFromMove, frac);
            float happiness = Happiness + progress;
            
            happiness = Mathf.Clamp01(happiness);
            return happiness;
        }

        public void PlaySmileyAnim()
        {           
            m_happyAnim.SetTrigger(m_happyAnimHash);
        }

        public void PlayTileAnim()
        {
            m_tileAnim.SetTrigger(m_tileAnimHash);
        }

        /// <summary>
        /// Trigger hashes are computed once per instance, so SetTrigger does not hash the names on
        /// every call.
        /// </summary>
        private int m_happyAnimHash = Animator.StringToHash("IsHappy");
        private int m_tileAnimHash = Animator.StringToHash("AnimateGem");
    }
