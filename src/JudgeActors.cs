/*
 * Drives the judge panel after a dance. It switches cameras into a split view, raises each judge's
 * score paddle, plays score and comment animations with voice audio, and shows comment text on
 * screen. Callers step through the judges with FullDanceShowJudgeScore and poll JudgeAnimComplete,
 * which turns true once Update has counted m_judgeAnimTimer down to zero. In score mode that timer
 * comes from the animator clip length one frame later, plus the voice duration reported to
 * OnDurationSync. In comment mode it is the comment length plus the wait for each comment, and
 * Update swaps in the second comment. PressedFastForwardButton shortens these same timers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using Zenject;

using UnityEngine.UI;


public class JudgeActors : BaseBehavior
{
    /// <summary>
    /// Scene setup for one judge. Its index in m_judgeActors is the judge id used for happiness
    /// data, judge scores and the voice event in JudgeIntroAudio.
    /// </summary>
    [System.Serializable]
    public class JudgeActor
    {
        public Animator m_animator; // animators and score comments belong to model but other stuff does not
        public string m_nameTerm;
        public string[] m_happyTerms;
        public string[] m_sadTerms;
        public GameObject m_commentPosition;
        public GameObject m_comment2Position;
        public Transform m_paddleAttachNode;
        public Transform m_cameraAttachNode;

        public JudgeScoreComments m_scoreComments; // scriptable objects
        public JudgeSecondCommentScript m_secondComment; // needs to correspond to names and applicable CL

        /// <summary>
        /// The score paddle that AddJudgePaddles creates for this judge and parents under
        /// m_paddleAttachNode.
        /// </summary>
        [HideInInspector]
        public Transform PaddleInstance
        { get; set; }
    }

    public JudgeScreenManager m_sundayJudgeScript;
    public Camera m_mainCamera; // Designer must drag this in to be able configure lighting
    public Camera m_judgeRenderCamera;
    public Camera m_dancerRenderCamera;
    public Transform m_dancerCameraAttachNode;


    [SerializeField]
    private float m_commentWait=2.0f;
    public GameObject m_judgeCommentRoot; // comment root always appears on camera
    public Text m_judgeCommentName;
    public Text m_judgeCommentText;
    public Text m_judgeCommentText2;
    [SerializeField]
    private float m_judgeCommentLength; // length of each comment
    public Button m_fastForwardButton; // For now, it just skips the animations




    // these are the animation hashes which control the animation transitions.
    private int m_showScoreGoodHash = Animator.StringToHash ("ShowScoreGood");
    private int m_showScoreBadHash = Animator.StringToHash ("ShowScoreBad");
    private int m_commentGoodHash = Animator.StringToHash ("CommentGood");
    private int m_commentBadHash = Animator.StringToHash ("CommentBad");
    private int m_toIdleHash = Animator.StringToHash ("ToIdle");
    private int m_badIdleHash = Animator.StringToHash ("ToIdleBad"); //not to be confused with a demotion to the second division
    public List<JudgeActor> m_judgeActors;
    public Transform[] m_judgeScorePaddles;
    /// <summary>
    /// Seconds left in the current score animation or comment sequence. Update counts it down, and
    /// JudgeAnimComplete reports true at zero or below.
    /// </summary>
    private float m_judgeAnimTimer;
    /// <summary>
    /// Number of times the comment timer has expired. Only the first expiry, while the value is 0,
    /// can bring up the second comment.
    /// </summary>
    private int m_commentCounter;
    /// <summary>
    /// Set to 1 or 2, depending on whether the judge's second comment script returned text.
    /// </summary>
    private int m_noofComments;
    /// <summary>
    /// Seconds left before the current comment text is hidden.
    /// </summary>
    private float m_commentTimer;
    private JudgeActor m_currentActor;
    /// <summary>
    /// True while a score is shown rather than a comment. It decides which timers fast forward
    /// changes.
    /// </summary>
    private bool m_scoring;
    /// <summary>
    /// Mood from the last FullDanceShowJudgeScore call. Update reuses it when it triggers the
    /// second comment animation.
    /// </summary>
    private bool m_happyAnim;
    /// <summary>
    /// Set by the first press so that each score or comment can be skipped only once. It is cleared
    /// when a new judge starts and again before the second comment.
    /// </summary>
    public bool FastForwardPressed { get; set; }
    /// <summary>
    /// Seconds since the last reset in FullDanceShowJudgeScore or DoneWithScoring, kept for
    /// analytics.
    /// </summary>
    public float FastForwardTime { get; set; }


    public GameObject m_dynamicJudgeLighting;


    [Inject]
    PlayerInventory m_playerInventory;

    [Inject]
    Match3Objectives m_match3Objectives;

    /// <summary>
    /// Hides the comment UI and both render cameras until scoring begins. It also wires up the fast
    /// forward button, which stays hidden until EnableJudgeActors.
    /// </summary>
    void Start()
    {
        if (m_judgeCommentRoot != null)
        {
            m_judgeCommentRoot.gameObject.SetActive(false);
        }
        m_judgeRenderCamera.gameObject.SetActive(false);
        m_dancerRenderCamera.gameObject.SetActive(false);

        if (m_fastForwardButton != null)
        {
            m_fastForwardButton.gameObject.SetActive(false);
            m_fastForwardButton.onClick.AddListener(() =>
                {
                    PressedFastForwardButton();
                });
        }

        m_happyAnim = false;
        m_scoring = false;
    }

    // Did this so we can time the animations when no voice clips are present
    public void OnDurationSync(float dur,object cookie, object callbackInfo)
    {
        // dur is divided by 1000 to match a timer counted in seconds, so a value of 2500 adds 2.5
        // seconds on top of the clip length set in FindJudgeAnimDuration.
        m_judgeAnimTimer += dur / 1000;

        // unregister, seems callback hangs around for too long, which
        // can cause "double timing"
        BRIBERO.Sound.MusicCallbackListener.OnDurationSync -= OnDurationSync;
    }


   

    /// <summary>
    /// Shows the fast forward button and the judge models, and turns the dynamic judge lighting off
    /// until BeginScoring or FullDanceShowJudgeScore turns it back on. m_fastForwardButton must be
    /// assigned.
    /// </summary>
    public void EnableJudgeActors()
    {
        m_fastForwardButton.gameObject.SetActive(true);

        for(int i=0; i<m_judgeActors.Count; i++)
        {
            if (m_judgeActors[i]!=null && m_judgeActors[i].m_animator != null){
                m_judgeActors[i].m_animator.gameObject.SetActive(true);
            }
        }

        if(m_dynamicJudgeLighting)
        {
            m_dynamicJudgeLighting.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every judge model. A null list is ignored.
    /// </summary>
    public void DisableJudgeActors()
    {
        if (m_judgeActors == null)
        {
            return;
        }
        for(int i=0; i<m_judgeActors.Count; i++)
        {
            if (m_judgeActors[i].m_animator != null)
            {
                m_judgeActors[i].m_animator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches to the split view. It raises OpenJudgeSplitScreen, turns the main camera off, and
    /// turns on the judge and dancer render cameras, with the dancer camera turned 180 degrees at
    /// its node. Call it before score-mode turns, which move the judge render camera from judge to
    /// judge.
    /// </summary>
    public void BeginScoring()
    {
        GameManager.Instance.m_eventManager.RaiseEvent(this,EventManager.EventType.OpenJudgeSplitScreen);

        m_mainCamera.gameObject.SetActive(false);

        // move the dancer camera attach node to the center of the hub
        ReparentCamera(m_dancerRenderCamera, m_dancerCameraAttachNode, 180);

        // turn on cameras
        m_judgeRenderCamera.gameObject.SetActive(true);
        m_dancerRenderCamera.gameObject.SetActive(true);

        if(m_dynamicJudgeLighting)
        {
            m_dynamicJudgeLighting.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps the camera to the parent's origin with only a yaw in degrees, so it takes the node's
    /// position and facing whatever pose it had before.
    /// </summary>
    private void ReparentCamera(Camera camera, Transform parentTransform, float yRotation)
    {
        camera.gameObject.transform.parent = parentTransform;
        camera.gameObject.transform.localPosition = Vector3.zero;
        camera.gameObject.transform.localEulerAngles = new Vector3(0,yRotation,0);
    }



    /// <summary>
    /// Puts each unhappy judge into the bad idle pose before the scores appear. It uses the same
    /// mood rule as the comment phase: the comment table's mood for this dance level and happiness,
    /// switched to happy when the judge score is above 7. Happy judges keep their default state.
    /// m_judgeHappiness needs an entry for every judge index.
    /// </summary>
    public void SetInitialHappySadState()
    {
        GameManager gameManager = GameManager.Instance;

        Match3Objectives.ObjectiveList myList = m_match3Objectives.m_objectiveLists[gameManager.CoreLoopType];

        DanceScript.DanceType danceType = myList.m_danceType;

        // level for this dance
        int danceLevel = FanLevelManager.Instance.GetDanceLevel(danceType);

        for (int judgeId = 0; judgeId < m_judgeActors.Count; judgeId++)
        {
            JudgeActor judgeActor = m_judgeActors[judgeId];
            float judgeScore = gameManager.m_coreLoopScoreData.m_judgeHappiness[judgeId];
            bool judgeHappy;
            // Only the mood flag is used here; the returned comment string is dropped.
            judgeActor.m_scoreComments.GetString(danceLevel, judgeScore, out judgeHappy);
            // hard code, tie Show and Comment together
            int score = m_sundayJudgeScript.GetJudgeScore(judgeId);
            // Example: a score of 8 makes the judge happy even when the table marks that happiness
            // as sad, while a score of 7 keeps the table's mood.
            if (score > 7) // > 7 is good
            {
                judgeHappy = true;
            }

            // set initial state rather than use trigger
            if (judgeHappy == false)
            {
                judgeActor.m_animator.SetTrigger(m_badIdleHash);
            }
        }
        
    }

    /// <summary>
    /// Plays one judge's turn. Without commenting, it starts the score paddle animation, reads its
    /// length a frame later, starts the intro voice and advances the judge panel. With commenting,
    /// it shows the comment text at the judge, plays the comment animation, sets the comment timers
    /// and moves the main camera to the judge. In both cases, poll JudgeAnimComplete to know when
    /// to move on.
    /// </summary>
    public void FullDanceShowJudgeScore(int judgeId, bool commenting)
    {
        if (m_dynamicJudgeLighting != null && m_dynamicJudgeLighting)
        {
            m_dynamicJudgeLighting.gameObject.SetActive(true);
        }

        // just get judge from manager and go from there
        JudgeActor judgeActor = m_judgeActors[judgeId];
        m_currentActor = judgeActor;

        // commenting - voice plays, otherwise player hears sfx
        m_scoring = !commenting;

        // Default trigger; each branch below replaces it.
        int trigger = m_commentGoodHash;

        // Each judge starts with fast forward available again and a fresh analytics time.
        FastForwardPressed = false;
        FastForwardTime = 0.0f;


        float judgeScore = GameManager.Instance.m_coreLoopScoreData.m_judgeHappiness[judgeId];
        int score = m_sundayJudgeScript.GetJudgeScore(judgeId);


        if (commenting)
        {
            Match3Objectives.ObjectiveList myList = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];

            DanceScript.DanceType danceType = myList.m_danceType;

            int danceLevel = FanLevelManager.Instance.GetDanceLevel(danceType);
            string commentString = judgeActor.m_scoreComments.GetString(danceLevel, judgeScore, out m_happyAnim);
            if (score > 7) // hard code, tie Show and Comment together
            {
                m_happyAnim = true;
            }


            if (m_happyAnim)
            {
                trigger = m_commentGoodHash;
                // In comment mode DanceScore is pushed to 9 for a good comment or 1 for a bad one.
                // Score mode instead sets it to the judge's actual score in FindJudgeAnimDuration.
                AkSoundEngine.SetRTPCValue("DanceScore",9.0f);
            }
            else
            {
                trigger = m_commentBadHash;
                AkSoundEngine.SetRTPCValue("DanceScore",1.0f);
            }

            if(m_judgeCommentRoot != null)
            {
                // Passing false keeps the comment root's local layout under the judge's comment
                // anchor.
                m_judgeCommentRoot.transform.SetParent(judgeActor.m_commentPosition.transform,false);
                m_judgeCommentRoot.gameObject.SetActive(true);
                m_judgeCommentName.text = DynamicLocalize.Translate(judgeActor.m_nameTerm, null);
                
                m_judgeCommentText.text = commentString;
                m_judgeCommentText.gameObject.SetActive(true);
                m_judgeCommentText2.gameObject.SetActive(false);
                
                // we get the component specified for this judge in the inspector and grab comment from it
                string secondComment = judgeActor.m_secondComment.GetComment();
                
                // A null or empty second comment, which is what the base JudgeSecondCommentScript
                // returns, limits the turn to a single comment.
                if (string.IsNullOrEmpty(secondComment))
                {
                    m_judgeCommentText2.text = string.Empty;
                    m_noofComments = 1;
                }
                else
                {
                    m_judgeCommentText2.text = secondComment;
                    m_noofComments = 2;
                }
            }

            
            // The first comment stays up for its length plus the wait.
            m_commentTimer = m_judgeCommentLength + m_commentWait;
            m_commentCounter = 0;

            Animator anim = m_judgeActors[judgeId].m_animator;
            anim.SetTrigger(trigger);

            // set timer to chat duration
            m_judgeAnimTimer = (m_judgeCommentLength * m_noofComments) + (m_noofComments * m_commentWait);
            
            // While framing the commenting judge, the main camera uses the judge lighting rig.
            m_mainCamera.GetComponent<LightingRigOverride>().m_lightingRig = m_dynamicJudgeLighting.GetComponent<LightingRig>();

            ReparentCamera(m_mainCamera, judgeActor.m_cameraAttachNode, 0);
            
        } else {
            
            // In score mode the mood depends only on the score: a score above 7 plays the good
            // paddle animation.
            m_happyAnim = false;
            if (score > 7) // hard code, tie Show and Comment together
            {
                m_happyAnim = true;
            }


            if (m_happyAnim)
            {
                trigger = m_showScoreGoodHash;
            }
            else
            {
                trigger = m_showScoreBadHash;
            }

            Animator anim = m_judgeActors[judgeId].m_animator;
            anim.SetTrigger(trigger);
            
            // The clip length is read one frame later, after the animator has acted on the
            // trigger.
            StartCoroutine(FindJudgeAnimDuration(judgeId,anim,commenting));
            
            ReparentCamera(m_judgeRenderCamera, judgeActor.m_cameraAttachNode, 0);

            GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.AdvanceJudgePanelScores );
        }
    }

    /// <summary>
    /// Ends the scoring run with one more panel advance and clears the fast forward state.
    /// </summary>
    public void DoneWithScoring()
    {
        GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.AdvanceJudgePanelScores );
        FastForwardPressed = false;
        FastForwardTime = 0.0f;
    }
    

    void Update()
    {   
        // track FF time for analytics
        FastForwardTime += Time.deltaTime;

        // All countdowns, including the comment swap, run only while the animation timer is
        // positive.
        if (m_judgeAnimTimer > 0.0f)
        {
            //time reduction section
            if (m_judgeAnimTimer > 0.0f)
            {
                m_judgeAnimTimer -= Time.deltaTime;
            }
            
            //comment pause section
            
            if (m_commentTimer > 0.0f)
            {
                m_commentTimer -= Time.deltaTime;
                // When a comment's time runs out, the first text is hidden. On the first expiry,
                // if there is a second comment, it appears with a fresh comment animation and
                // timer. Later expiries only raise the counter.
                if (m_commentTimer <= 0.0f)
                {
                    m_judgeCommentText.gameObject.SetActive(false);
                    
                    int index = m_commentCounter;
                    switch (index)
                    {
                    case 0:
                        // show second comment
                        if (m_noofComments > 1)
                        {
                            m_judgeCommentText2.gameObject.SetActive(true);
                            int trigger = m_commentGoodHash;

                            if (m_happyAnim)
                            {
                                trigger = m_commentGoodHash;
                                
                            }
                            else
                            {
                                trigger = m_commentBadHash;
                                
                            }
                            
                            Animator anim = m_currentActor.m_animator;
                            anim.SetTrigger(trigger);

                            // just set the animation time for comment, so it'll fast forward correctly
                            m_commentTimer = m_judgeCommentLength + m_commentWait;
                            
                            // Allow fast forward again so the second comment can also be skipped.
                            FastForwardPressed = false;
                            
                        }
                        

                        break;
                        
                    default:
                        break;
                    }
                    
                    m_commentCounter++;
                }
            }
        }
    }

    /// <summary>
    /// True once the current score or comment sequence has run out. After fast forward sets the
    /// timer to 0.001, this happens one frame later.
    /// </summary>
    public bool JudgeAnimComplete()
    {
        return (m_judgeAnimTimer <= 0.0f);
    }

    /// <summary>
    /// Sets the animation timer to the length of the state the animator is entering if a transition
    /// is under way, otherwise to the current state's length. It then sets DanceScore to the
    /// judge's actual score. In score mode it also starts the intro voice and subscribes
    /// OnDurationSync, so the wait becomes clip length plus voice length.
    /// </summary>
    IEnumerator FindJudgeAnimDuration(int judgeId, Animator anim, bool commenting)
    {
        // Getting the wrong animation duration sometimes, need to
        // wait a single frame for Mecanim to transition
        yield return new WaitForEndOfFrame();
        
        if (anim.IsInTransition(0))
        {
            m_judgeAnimTimer = anim.GetNextAnimatorStateInfo(0).length;
            AkSoundEngine.SetRTPCValue("DanceScore", m_sundayJudgeScript.GetJudgeScore(judgeId));


            // only need to play a judge intro sound if they're not commenting
            if (commenting == false)
            {
                JudgeIntroAudio(judgeId);
                BRIBERO.Sound.MusicCallbackListener.OnDurationSync += OnDurationSync;
            }
        }
        else
        {
            m_judgeAnimTimer = anim.GetCurrentAnimatorStateInfo(0).length;
            AkSoundEngine.SetRTPCValue("DanceScore", m_sundayJudgeScript.GetJudgeScore(judgeId));
            
            if (commenting == false)
            {
                JudgeIntroAudio(judgeId);
                
                BRIBERO.Sound.MusicCallbackListener.OnDurationSync += OnDurationSync;
            }
        }

    }

    /// <summary>
    /// Spawns one score paddle per judge from the prefab array, indexed by score minus one, so a
    /// score of 8 uses element 7. Scores must lie between 1 and the array length. Does nothing when
    /// there are no paddle prefabs.
    /// </summary>
    public void AddJudgePaddles()
    {
        if (m_judgeScorePaddles == null || m_judgeScorePaddles.Length == 0)
        {
            return;
        }

        for(int i=0; i<m_judgeActors.Count; i++)
        {
            int score = m_sundayJudgeScript.GetJudgeScore(i);
            // only one of each
            m_judgeActors[i].PaddleInstance = GameObject.Instantiate(m_judgeScorePaddles[score-1]) as Transform;
            m_judgeActors[i].PaddleInstance.parent = m_judgeActors[i].m_paddleAttachNode;
            m_judgeActors[i].PaddleInstance.transform.localPosition = Vector3.zero;
            m_judgeActors[i].PaddleInstance.transform.localEulerAngles = Vector3.zero;
        }
    }


    /// <summary>
    /// Posts the intro voice event for judge ids 0 to 3 and asks for an AK_Duration callback; other
    /// ids play nothing. Each callback delegate is built once and kept in a static field, and all
    /// four point at the same MusicCallback.
    /// </summary>
    public void JudgeIntroAudio(int judgeId)
    {

        // Jackie is the 0th judge
        switch (judgeId)
        {
        case 0: // Jackie
            if (s_jackieDurationCallback == null)
            {
                s_jackieDurationCallback = BRIBERO.Sound.MusicCallbackListener.MusicCallback;
            }
            AkSoundEngine.PostEvent ("vox_ECL_liveShow_judgeScore_jackie", WwiseAudioEvent.DefaultSoundObject, (uint)(AkCallbackType.AK_Duration), s_jackieDurationCallback, null);
            break;
        case 1: // Goodwin
            if (s_goodwinDurationCallback == null)
            {
                s_goodwinDurationCallback = BRIBERO.Sound.MusicCallbackListener.MusicCallback;
            }
            AkSoundEngine.PostEvent ("vox_ECL_liveShow_judgeScore_goodwin", WwiseAudioEvent.DefaultSoundObject, (uint)(AkCallbackType.AK_Duration), s_goodwinDurationCallback, null);
            break;
        case 2: // Ashlyn
            if (s_ashlynDurationCallback == null)
            {
                s_ashlynDurationCallback = BRIBERO.Sound.MusicCallbackListener.MusicCallback;
            }
            AkSoundEngine.PostEvent ("vox_ECL_liveShow_judgeScore_ashlyn", WwiseAudioEvent.DefaultSoundObject, (uint)(AkCallbackType.AK_Duration), s_ashlynDurationCallback, null);

            break;
        case 3: // Laurent
            if (s_laurentDurationCallback == null)
            {
                s_laurentDurationCallback = BRIBERO.Sound.MusicCallbackListener.MusicCallback;
            }
            AkSoundEngine.PostEvent ("vox_ECL_liveShow_judgeScore_laurent", WwiseAudioEvent.DefaultSoundObject, (uint)(AkCallbackType.AK_Duration), s_laurentDurationCallback, null);
            break;

        default:
            break;
        }

    }

    public void ReturnJudgeToIdle(int judgeId)
    {
        Animator anim = m_judgeActors[judgeId].m_animator;
        anim.SetTrigger(m_toIdleHash);
    }

    public void HideComments()
    {
        m_judgeCommentRoot.SetActive(false);
    }



    /// <summary>
    /// Acts only on the first press for a turn. In score mode it cuts the animation timer to 0.001,
    /// so the turn ends on the next frame. In comment mode it removes the rest of the current
    /// comment from the total and cuts the comment timer to 0.001, so Update moves on to the next
    /// comment on the next frame.
    /// </summary>
    private void PressedFastForwardButton()
    {
        if(!FastForwardPressed){
            FastForwardPressed = true;

            float fastForwardTo = 0.001f;
            // while in "scoring" mode
            if(m_scoring){
                
                if(m_judgeAnimTimer > 0.0f){
                    m_judgeAnimTimer = fastForwardTo;
                }
                
            } else {
                // speed up judge comments
                if (m_commentTimer > 0.0f)
                {
                    // Example: with 8 seconds left in total and 3 left on this comment, 5 remain,
                    // which is the time still owed to the second comment.
                    m_judgeAnimTimer = m_judgeAnimTimer - m_commentTimer;
                    
                    if ( (m_judgeAnimTimer > 0.0f) && (m_judgeAnimTimer <= 0.0f) ){
                        m_judgeAnimTimer = fastForwardTo;
                    }
                    
                    m_commentTimer = fastForwardTo;
                    
                    // Don't show a leftover comment on the off chance somebody IS skipping...
                    m_judgeCommentText.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Static, so the delegates are built once and shared by every instance. JudgeIntroAudio fills
    /// them on first use.
    /// </summary>
    private static AkCallbackManager.EventCallback s_jackieDurationCallback;
    private static AkCallbackManager.EventCallback s_goodwinDurationCallback;
    private static AkCallbackManager.EventCallback s_ashlynDurationCallback;
    private static AkCallbackManager.EventCallback s_laurentDurationCallback;
}
