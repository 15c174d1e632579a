/*
 * Animates the costume booster icons after the dress is chosen, applying each bonus to the match-3
 * game once its icon is gone. InitialiseDressBoosters fills icon values for the current outfit,
 * shows the spinning dress and starts its timer. AnimateDressBoosters then visits the active icons
 * in order, with a skippable pause between them. Moves, fans and tile icons fly to a target and
 * are watched by a second coroutine that applies the effect when the icon reads null. Bomb and
 * multiplier icons launch effects on the board. The run ends when every tracked icon and flying
 * bomb is gone, then re-enables input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using Zenject;

using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

public class Match3DressBoosts : BaseBehavior
{
    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private PlayerInventory m_playerInventory;
    [Inject]
    private Match3Objectives m_match3Objectives;

    /// <summary>
    /// Raised when a moves booster icon is gone, just before the moves count is updated; the audio
    /// cue plays only when something subscribes.
    /// </summary>
    public event System.Action OnFansBoostArrives = null;
    public event System.Action OnMovesBoostArrives = null;

    /// <summary>
    /// Must carry a CanvasGroup; SpinnyDressCoroutine turns off its raycast blocking and
    /// interactivity once the flight time has passed.
    /// </summary>
    public GameObject m_spinnyRootObject;

    /// <summary>
    /// Hidden in Start and shown again by InitialiseDressBoosters.
    /// </summary>
    public GameObject[] m_enableDisableObjects;

    private CharacterCustomisationLink m_characterCustomisation;
    private ClothingDataInterface m_clothingData;

    public Camera m_camera;
    public GameObject m_dress;
    public Match3Script m_match3Script;
    [Range(0.0f, 10.0f)]
    public float m_preFlightTime = 0.0f;
    [Range(0.0f, 10.0f)]
    public float m_flightTime = 0.0f;
    [Range(0.0f, 10.0f)]
    public float m_fadeTime = 0.0f;
    [Range(0.0f, 1.0f)]
    public float m_fullScreenBlockingAlpha = 0.0f;
    [Range(0.0f, 10.0f)]
    public float m_boosterIntervalTime = 0.5f;
    [Range(0.0f, 10.0f)]
    public float m_bombIntervalTime = 0.5f;
    /// <summary>
    /// Multiplies the gap between successive bombs of one booster, so with intervals of 0.5 and 0.9
    /// the gaps are 0.5, 0.45 and 0.405 seconds.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float m_bombIntervalDelta = 0.9f;
    [Range(0.0f, 10.0f)]
    public float m_bombFadeSpeed = 5.0f;
    public float m_notWorkingBoosterFadeSpeed = 4.0f;

    [SerializeField]
    private float m_movesBoosterSpeed = 0.0f;
    [SerializeField]
    private float m_movesBoosterMinScale = 0.0f;
    [SerializeField]
    private float m_fansBoosterSpeed = 0.0f;
    [SerializeField]
    private float m_fansBoosterMinScale = 0.0f;
    [SerializeField]
    private float m_extraGemsSpeed = 0.0f;
    [SerializeField]
    private float m_extraGemsScale = 0.0f;
    [SerializeField]
    private float m_dressBoosterBombIconSpeed = 0.0f;
    [SerializeField]
    private float m_dressBoosterBombIconScale = 0.0f;
    [SerializeField]
    private float m_dressBoosterTileMultiplierSpeed = 0.0f;
    [SerializeField]
    private float m_dressBoosterTileMultiplierScale = 0.0f;
    /// <summary>
    /// This and the curve below shape the arc of every icon flight made through CurveInterpolation.
    /// </summary>
    [SerializeField]
    private float m_particleCurveMidHeight = 0.25f;
    [SerializeField]
    private AnimationCurve m_curveParticlePositionLerp = null;

    /// <summary>
    /// Count of fast-forward presses; SpinnyDressCoroutine runs at (count + 1) times normal speed.
    /// </summary>
    private int m_fastForwardButtonPressed = 0;
    /// <summary>
    /// Position in Match3Script's dress bomb lists, shared by all bomb boosters in one run and
    /// reset at the start of AnimateDressBoostersCoroutine.
    /// </summary>
    private int m_bombCounter = 0;

    [Serializable]
    public class DressBonusPanel
    {
        public GameObject m_rootObject = null;
        public Text m_amountText = null;
        [HideInInspector]
        public Vector3 m_from;
        [HideInInspector]
        public Vector3 m_to;
    }

    public List<GameObject> m_boosterIcons;
    public Dictionary<CostumeBonusType, Sprite> m_dressBonusIcons;
    public List<Sprite> m_specialBombIcons;
    public DressPopulatorSupport m_dressPopulatorSupport;

    /// <summary>
    /// Icons still in flight; the main coroutine finishes only after every entry reads null.
    /// </summary>
    private List<GameObject> m_thingsToWaitFor = new List<GameObject>();

    /// <summary>
    /// Static so it is visible without an instance; true from AnimateDressBoosters until one second
    /// after input is re-enabled.
    /// </summary>
    public static bool BoostsAndAnimationsInProgress
    {
        get;
        set;
    }

    /// <summary>
    /// Maps each tile objective type to the tile bonus type of the same number.
    /// </summary>
    public static Dictionary<GameManager.CoreLoopObjectiveType, CostumeBonusType> m_objectiveTypeToBonusType = new Dictionary<GameManager.CoreLoopObjectiveType, CostumeBonusType>()
    {
        { GameManager.CoreLoopObjectiveType.Tile1, CostumeBonusType.Tile1 },
        { GameManager.CoreLoopObjectiveType.Tile2, CostumeBonusType.Tile2 },
        { GameManager.CoreLoopObjectiveType.Tile3, CostumeBonusType.Tile3 },
        { GameManager.CoreLoopObjectiveType.Tile4, CostumeBonusType.Tile4 },
        { GameManager.CoreLoopObjectiveType.Tile5, CostumeBonusType.Tile5 }
    };

    /// <summary>
    /// Set by InitialiseDressBoosters; if the text is null, fans boosts never show the multiplier
    /// UI.
    /// </summary>
    private GameObject m_dressFansMultiplierUI;
    private Text m_dressFansMultiplierText;

    void Start()
    {
        foreach(GameObject spinnyObject in m_enableDisableObjects)
        {
            spinnyObject.SetActive(false);
        }
    }

    /// <summary>
    /// The flag is set before the coroutine starts, so it already reads true on the same frame; the
    /// coroutine runs on OffNodeCoroutine.Instance rather than on this component.
    /// </summary>
    public void AnimateDressBoosters(Match3MovesScript moves, GameObject fans, Camera uiCamera, Camera spinnyDressCamera, StepTilesObjective[] stepObjectives, Camera match3Camera)
    {
        Match3DressBoosts.BoostsAndAnimationsInProgress = true;
        
        OffNodeCoroutine.Instance.StartCoroutine(AnimateDressBoostersCoroutine(moves, fans, uiCamera, spinnyDressCamera, stepObjectives, match3Camera));
    }

    public IEnumerator AnimateDressBoostersCoroutine(Match3MovesScript moves, GameObject fans, Camera uiCamera, Camera spinnyDressCamera, StepTilesObjective[] stepObjectives, Camera match3Camera)
    {
        // Icons are fetched again and the active ones are detached from their group before any
        // flight starts.
        m_boosterIcons = m_dressPopulatorSupport.m_populator.GetBoosterIcons();
        ExtractBoostersFromGroup();
        m_thingsToWaitFor.Clear();

        bool firstBoost = true;
        m_bombCounter = 0;

        // Inactive icons are skipped entirely, and the interval wait comes only between active
        // icons, never before the first.
        for(int iBooster = 0; iBooster < m_boosterIcons.Count; iBooster++)
        {
            if(m_boosterIcons[iBooster].activeSelf)
            {
                if(!firstBoost)
                {
                    yield return OffNodeCoroutine.Instance.StartCoroutine(SkippableWait(m_boosterIntervalTime));
                }

                BoosterIcon icon = m_boosterIcons[iBooster].GetComponent<BoosterIcon>();

                // Each case waits on its own coroutine, which returns when its icon is gone or on
                // a key press; a key press moves on to the next icon while the earlier one keeps
                // flying, and its effect still lands later.
                switch(icon.m_bonusType)
                {
                    case CostumeBonusType.Moves:
                    case CostumeBonusType.GerardMoves:
                    {
                        yield return OffNodeCoroutine.Instance.StartCoroutine(MovesBoosterCoroutine(m_boosterIcons[iBooster], moves, uiCamera, spinnyDressCamera));
                    }

                    break;

                    case CostumeBonusType.FanBonusMultiplier:
                    case CostumeBonusType.CrossWardrobeFans:
                    case CostumeBonusType.CrossWardrobeFansTotal:
                    {
                        yield return OffNodeCoroutine.Instance.StartCoroutine(FansBoosterCoroutine(m_boosterIcons[iBooster], fans, uiCamera, spinnyDressCamera));
                    }

                    break;

                    case CostumeBonusType.Tile1:
                    case CostumeBonusType.Tile2:
                    case CostumeBonusType.Tile3:
                    case CostumeBonusType.Tile4:
                    case CostumeBonusType.Tile5:
                    {
                        yield return OffNodeCoroutine.Instance.StartCoroutine(TileBoosterCoroutine(m_boosterIcons[iBooster], stepObjectives, uiCamera, spinnyDressCamera));
                    }

                    break;

                    case CostumeBonusType.SpecialBombs:
                    {
                        yield return OffNodeCoroutine.Instance.StartCoroutine(BombBoosterCoroutine(m_boosterIcons[iBooster]));
                    }

                    break;

                    case CostumeBonusType.Tile1Multiplier:
                    case CostumeBonusType.Tile2Multiplier:
                    case CostumeBonusType.Tile3Multiplier:
                    case CostumeBonusType.Tile4Multiplier:
                    case CostumeBonusType.Tile5Multiplier:
                    {
                        yield return OffNodeCoroutine.Instance.StartCoroutine(TileMultiplierCoroutine(m_boosterIcons[iBooster], stepObjectives, uiCamera, spinnyDressCamera));
                    }

                    break;

                    default:
                    {
                        // Unrecognised bonus types are hidden with no effect, but they still count
                        // as a boost for the interval wait.
                        m_boosterIcons[iBooster].SetActive(false);
                    }
                    break;
                }

                firstBoost = false;
            }
        }

        // Yields at least one frame even when the list is empty; Unity's null check also treats
        // destroyed icons as null.
        bool waitingForThings = true;
        while(waitingForThings)
        {
            yield return null;
            waitingForThings = false;

            foreach(GameObject thingToWaitFor in m_thingsToWaitFor)
            {
                if(thingToWaitFor != null)
                {
                    waitingForThings = true;
                }
            }
        }

        m_thingsToWaitFor.Clear();

        // Bomb and multiplier boosters add nothing to m_thingsToWaitFor, so this wait covers their
        // flying effects.
        while(m_match3Script.FlyingBombsInFlight != 0)
        {
            yield return null;
        }

        m_match3Script.EnableInput(true);

        yield return new WaitForSeconds(1.0f);

        Match3DressBoosts.BoostsAndAnimationsInProgress = false;

        yield break;
    }

    /// <summary>
    /// Waits up to the given seconds of game time and stops early on the first frame any key goes
    /// down; a zero or negative duration returns at once. At 60 fps a 0.5 s wait lasts about 30
    /// frames.
    /// </summary>
    private IEnumerator SkippableWait(float seconds)
    {
        float elapsed = 0.0f;

        while(elapsed < seconds)
        {
            if(Input.anyKeyDown)
            {
                yield break;
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// Returns the first objective whose type matches, skipping greyed-out ones unless allowGrey is
    /// set, or null when none qualifies.
    /// </summary>
    private StepTilesObjective FindObjective(StepTilesObjective[] stepObjectives, GameManager.CoreLoopObjectiveType objectiveType, bool allowGrey)
    {
        var greyed = false;

        for(int iObjective = 0; iObjective < stepObjectives.Length; iObjective++)
        {
            if(stepObjectives[iObjective].GetObjective().m_objectiveType == objectiveType)
            {
                if(allowGrey || !stepObjectives[iObjective].IsGreyedOut())
                {
                    return stepObjectives[iObjective];
                }
            }
        }

        return null;
    }

    public IEnumerator TileBoosterCoroutine(GameObject boosterIconObject, StepTilesObjective[] stepObjectives, Camera uiCamera, Camera spinnyDressCamera)
    {
        BoosterIcon boosterIcon = boosterIconObject.GetComponent<BoosterIcon>();
        AkSoundEngine.PostEvent("ui_ECL_match3_booster_fly", WwiseAudioEvent.DefaultSoundObject);
        // Subtracts a fixed offset from the bonus enum value; the result serves both as the
        // objective type and as the index into m_tileMatchesByColour.
        int tileIndex = (int)boosterIcon.m_bonusType - 4;
        GameManager.CoreLoopObjectiveType objectiveType = (GameManager.CoreLoopObjectiveType)tileIndex;
        StepTilesObjective stepObjective = FindObjective(stepObjectives, objectiveType, true);

        // With a target, the icon arcs to it while shrinking to m_extraGemsScale; without one it
        // just shrinks to zero in place.
        if(stepObjective != null)
        {
            Vector3 targetPosition = stepObjective.gameObject.transform.position;

            UIAnimation.CurveInterpolation(UIAnimation.AnimationType.Translate, boosterIconObject, boosterIconObject.transform.position, targetPosition, m_extraGemsSpeed, true, spinnyDressCamera, uiCamera, m_particleCurveMidHeight, m_curveParticlePositionLerp);
            UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(m_extraGemsScale, m_extraGemsScale, m_extraGemsScale), m_extraGemsSpeed, false, true);
        }
        else
        {
            UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(0.0f, 0.0f, 0.0f), m_notWorkingBoosterFadeSpeed, true, true);
        }

        // The icon is registered and passed to TileBoosterInMotion in both branches, so the tile
        // count is credited even without a matching objective.
        m_thingsToWaitFor.Add(boosterIconObject);
        OffNodeCoroutine.Instance.StartCoroutine(TileBoosterInMotion(boosterIconObject, stepObjective, tileIndex, boosterIcon.BaseValue));

        while(boosterIconObject != null)
        {
            if(UnityEngine.Input.anyKeyDown)
            {
                yield break;
            }

            yield return null;
        }

        yield break;
    }


    /// <summary>
    /// Polls until the icon is gone, then adds baseValue to the per-colour match count; only if
    /// there is an objective does it play the arrival cue and update that objective.
    /// </summary>
    public IEnumerator TileBoosterInMotion(GameObject boosterIconObject, StepTilesObjective stepObjective, int tileIndex, int baseValue)
    {
        while(boosterIconObject != null)
        {
            yield return null;
        }

        GameManager.Instance.m_coreLoopScoreData.m_tileMatchesByColour[tileIndex] += baseValue;

        // Tell objective to add to its graphics
        if(stepObjective != null)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_booster_tiles", WwiseAudioEvent.DefaultSoundObject);
            stepObjective.OnDressBoostArrival(baseValue);
        }

        yield break;
    }

    public IEnumerator TileMultiplierCoroutine(GameObject boosterIconObject, StepTilesObjective[] stepObjectives, Camera uiCamera, Camera spinnyDressCamera)
    {
        BoosterIcon boosterIcon = boosterIconObject.GetComponent<BoosterIcon>();
        AkSoundEngine.PostEvent("ui_ECL_match3_booster_fly", WwiseAudioEvent.DefaultSoundObject);
        // A different fixed offset turns the multiplier bonus type into a colour index, which is
        // compared against m_dressBoosterTileMultiplierColours.
        int colourIndex = (int)boosterIcon.m_bonusType - 11;
        Vector3 targetPosition = Vector3.zero;
        float intervalTime = m_bombIntervalTime;

        if(m_match3Script.m_dressBoosterTileMultiplierIndices != null && m_match3Script.m_dressBoosterTileMultiplierIndices.Count > 0)
        {
            // Indices and colours are read as parallel lists by position; every entry with this
            // colour launches one flying multiplier from the icon.
            for(int multiplierIndex = 0; multiplierIndex < m_match3Script.m_dressBoosterTileMultiplierIndices.Count; multiplierIndex++)
            {
                if(m_match3Script.m_dressBoosterTileMultiplierColours[multiplierIndex] == colourIndex)
                {
                    m_match3Script.BeginFlyingMultiplier(boosterIconObject, m_match3Script.m_dressBoosterTileMultiplierIndices[multiplierIndex], colourIndex);
                }
            }
        }

        // The icon shrinks to zero in place and is not added to m_thingsToWaitFor.
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(0.0f, 0.0f, 0.0f), m_bombFadeSpeed, true, true);

        // Returns once no bombs are in flight, including those from earlier boosters, or on a key
        // press.
        while(m_match3Script.FlyingBombsInFlight != 0)
        {
            if(UnityEngine.Input.anyKeyDown)
            {
                yield break;
            }

            yield return null;
        }

        yield break;
    }

    public IEnumerator MovesBoosterCoroutine(GameObject boosterIconObject, Match3MovesScript moves, Camera uiCamera, Camera spinnyDressCamera)
    {
        BoosterIcon boosterIcon = boosterIconObject.GetComponent<BoosterIcon>();
        // Read before the flight, so MovesBoosterInMotion still has the value after the icon is
        // gone.
        int movesCount = boosterIcon.BaseValue;

        AkSoundEngine.PostEvent("ui_ECL_match3_booster_fly", WwiseAudioEvent.DefaultSoundObject);
        UIAnimation.CurveInterpolation(UIAnimation.AnimationType.Translate, boosterIconObject, boosterIconObject.transform.position, moves.transform.position, m_movesBoosterSpeed, true, spinnyDressCamera, uiCamera, m_particleCurveMidHeight, m_curveParticlePositionLerp);
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(m_movesBoosterMinScale, m_movesBoosterMinScale, m_movesBoosterMinScale), m_movesBoosterSpeed, false, true);

        m_thingsToWaitFor.Add(boosterIconObject);
        OffNodeCoroutine.Instance.StartCoroutine(MovesBoosterInMotion(boosterIconObject, moves, movesCount));

        while(boosterIconObject != null)
        {
            if(UnityEngine.Input.anyKeyDown)
            {
                yield break;
            }

            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// The event and its audio fire only when there is a subscriber, while DressBoostArrives always
    /// runs with the captured count.
    /// </summary>
    public IEnumerator MovesBoosterInMotion(GameObject boosterIconObject, Match3MovesScript moves, int movesCount)
    {
        while(boosterIconObject != null)
        {
            yield return null;
        }

        if(OnMovesBoostArrives != null)
        {
            AkSoundEngine.SetSwitch("PitchedSound", "Booster_Moves", WwiseAudioEvent.DefaultSoundObject);
            AkSoundEngine.PostEvent("ui_ECL_match3_pitchedSound", WwiseAudioEvent.DefaultSoundObject);
            OnMovesBoostArrives();
        }

        moves.DressBoostArrives(movesCount);

        yield break;
    }

    public IEnumerator FansBoosterCoroutine(GameObject boosterIconObject, GameObject fans, Camera uiCamera, Camera spinnyDressCamera)
    {
        BoosterIcon boosterIcon = boosterIconObject.GetComponent<BoosterIcon>();
        // Captured before the flight, so the text survives the icon being destroyed.
        string boostText = boosterIcon.GetText();

        AkSoundEngine.PostEvent("ui_ECL_match3_booster_fly", WwiseAudioEvent.DefaultSoundObject);
        UIAnimation.CurveInterpolation(UIAnimation.AnimationType.Translate, boosterIconObject, boosterIconObject.transform.position, fans.transform.position, m_fansBoosterSpeed, true, spinnyDressCamera, uiCamera, m_particleCurveMidHeight, m_curveParticlePositionLerp);
        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(m_fansBoosterMinScale, m_fansBoosterMinScale, m_fansBoosterMinScale), m_fansBoosterSpeed, false, true);

        m_thingsToWaitFor.Add(boosterIconObject);
        OffNodeCoroutine.Instance.StartCoroutine(FansBoosterInMotion(boosterIconObject, boostText));

        while(boosterIconObject != null)
        {
            if(UnityEngine.Input.anyKeyDown)
            {
                yield break;
            }

            yield return null;
        }

        yield break;
    }

    public IEnumerator FansBoosterInMotion(GameObject boosterIconObject, string boostText)
    {
        while(boosterIconObject != null)
        {
            yield return null;
        }

        if(OnFansBoostArrives != null)
        {
            AkSoundEngine.PostEvent("ui_ECL_match3_booster_fans", WwiseAudioEvent.DefaultSoundObject);
            OnFansBoostArrives();
        }

        // Every fans booster writes into the same text, so the last one to land decides what is
        // shown.
        if(m_dressFansMultiplierText != null)
        {
            m_dressFansMultiplierText.text = boostText;
            m_dressFansMultiplierUI.SetActive(true);
        }
    }

    public IEnumerator BombBoosterCoroutine(GameObject boosterIconObject)
    {
        BoosterIcon boosterIcon = boosterIconObject.GetComponent<BoosterIcon>();
        Vector3 targetPosition = Vector3.zero;
        float intervalTime = m_bombIntervalTime;

        // With no dress bomb slots on the board, no bombs are launched and the icon just fades.
        if(m_match3Script.m_dressBoosterBombIndices != null && m_match3Script.m_dressBoosterBombIndices.Count > 0)
        {
            // Captured once because BaseValue is decremented inside the loop; a booster worth 3
            // launches 3 bombs while its label counts down 2, 1, 0.
            int bombsToAward = boosterIcon.BaseValue;

            for(int bomb = 0; bomb < bombsToAward; bomb++)
            {
                if(bomb > 0)
                {
                    yield return OffNodeCoroutine.Instance.StartCoroutine(SkippableWait(intervalTime));
                    intervalTime *= m_bombIntervalDelta;
                }

                // Slots past the end of the board's list are skipped but still used up, so later
                // bomb boosters in the same run also find no slot.
                if(m_bombCounter < m_match3Script.m_dressBoosterBombIndices.Count)
                {
                    m_match3Script.BeginDressBomb(boosterIconObject, m_match3Script.m_dressBoosterBombIndices[m_bombCounter], m_match3Script.m_dressBoosterBombTypes[m_bombCounter]);
                }

                m_bombCounter++;

                // The label never goes below zero.
                if(boosterIcon.BaseValue > 0)
                {
                    boosterIcon.BaseValue -= 1;
                    boosterIcon.SetValueText(boosterIcon.BaseValue);
                }

                AkSoundEngine.SetSwitch("PitchedSound", "Booster_Bomb", WwiseAudioEvent.DefaultSoundObject);
                AkSoundEngine.PostEvent("ui_ECL_match3_pitchedSound", WwiseAudioEvent.DefaultSoundObject);
            }
        }

        UIAnimation.LinearInterpolation(UIAnimation.AnimationType.Scale, boosterIconObject, boosterIconObject.transform.localScale, new Vector3(0.0f, 0.0f, 0.0f), m_bombFadeSpeed, true, true);

        while(m_match3Script.FlyingBombsInFlight != 0)
        {
            if(UnityEngine.Input.anyKeyDown)
            {
                yield break;
            }

            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// Moves each active icon up one level in the hierarchy while keeping its world position, so it
    /// no longer sits under its group; the icon's parent must itself have a parent.
    /// </summary>
    public void ExtractBoostersFromGroup()
    {
        foreach(var boosterIcon in m_boosterIcons)
        {
            if(boosterIcon.activeSelf)
            {
                var parentHolder = boosterIcon.transform.parent;
                boosterIcon.transform.SetParent(parentHolder.parent, true);
            }
        }
    }

    /// <summary>
    /// Stores the fans multiplier UI, fills icon values for the current outfit, shows the dress
    /// display and camera, and starts the spin timer.
    /// </summary>
    public void InitialiseDressBoosters(GameObject dressFansMultiplierUI, Text dressFansMultiplierText)
    {
        m_dressFansMultiplierUI = dressFansMultiplierUI;
        m_dressFansMultiplierText = dressFansMultiplierText;
        
        PopulateNumbersForCurrentOutfit();
        foreach(GameObject spinnyObject in m_enableDisableObjects)
        {
            spinnyObject.SetActive(true);
        }
        m_camera.gameObject.SetActive(true);
        m_dress.gameObject.SetActive(true);

        OffNodeCoroutine.Instance.StartCoroutine(SpinnyDressCoroutine());
    }

    /// <summary>
    /// After m_preFlightTime, moveLerp climbs by (presses + 1) * deltaTime / m_flightTime each
    /// frame. With a flight time of 2 it takes about 2 s with no presses and about 1 s after one
    /// press, after which the spinny canvas stops blocking input.
    /// </summary>
    private IEnumerator SpinnyDressCoroutine()
    {
        yield return new WaitForSeconds(m_preFlightTime);

        CanvasGroup canvasGroup = m_spinnyRootObject.GetComponent<CanvasGroup>();
        float speedMultiplier = (float)m_fastForwardButtonPressed + 1.0f;
        float moveLerp = 0.0f;

        while(moveLerp < 1.0f)
        {
            yield return null;
            
            speedMultiplier = ((float)m_fastForwardButtonPressed + 1.0f);
            // Presses are read every frame, so one made mid-flight speeds up the rest; with
            // m_flightTime at 0 the step is infinite and the loop ends after one frame.
            moveLerp += (speedMultiplier * Time.deltaTime) / m_flightTime;
        }

        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        yield break;
    }

    /// <summary>
    /// Looks up the current outfit's clothing recipe and, if it is found, localizes the populator
    /// labels from it. It then raises the shown value of cross-wardrobe fans icons by the pro
    /// dancer fan boost for the recipe's dance.
    /// </summary>
    private void PopulateNumbersForCurrentOutfit()
    {
        ClothingRecipe recipe = null;

        m_characterCustomisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;

        m_clothingData = m_characterCustomisation.Data.m_clothes;
        if(m_clothingData.TryGetItem(m_playerProfile.FemaleCharacter.clothingId, out recipe))
        {
            m_dressPopulatorSupport.m_populator.PerformLocalization(m_playerProfile.FemaleCharacter, recipe, m_dressPopulatorSupport.m_labels, m_clothingData);
        }

        m_boosterIcons = m_dressPopulatorSupport.m_populator.GetBoosterIcons();
        for(int i = 0; i < m_boosterIcons.Count; i++)
        {
            BoosterIcon iBoosterIcon = m_boosterIcons[i].GetComponent<BoosterIcon>();
            
            if(iBoosterIcon.m_bonusType == CostumeBonusType.CrossWardrobeFans)
            {
                // Only the label includes the fan boost; BaseValue stays unchanged.
                int boost = ProDancers.Instance.FanBoost(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType, recipe.m_dance);
                iBoosterIcon.SetValueText(iBoosterIcon.BaseValue + boost);
            }
        }
    }

    /// <summary>
    /// Each press raises the spin speed multiplier by one.
    /// </summary>
    public void FastForwardButtonPressed()
    {
        m_fastForwardButtonPressed++;
    }
}
