/*
 * Builds and drives the UI row for one star objective. InitialPopulate clones one step or judge
 * tile per dance step under the template's parent, registers each tile image with the
 * ParticleEffectManager when progress is shown, and then adds stars, a multiplier label and tick,
 * or hides the star text, depending on the core loop type. SetComplete later recolours whatever
 * was created, plays a sound and raises the stored rehearsal fan multiplier. The clones are kept
 * in m_stepObjectives and m_stars, which OnDestroy destroys and clears.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DanceStarObjective : MonoBehaviour
{
    /// <summary>
    /// Template star: InitialPopulate hides it and, in SingleMoveTraining only, clones it once per
    /// star.
    /// </summary>
    public Image m_referenceStar;
    public Text m_text;
    public Image m_tick;
    public Image m_panelContainer;
    public GameObject m_starTextHolder;
    
    
    /// <summary>
    /// Templates for the per-step tiles. The judge template is cloned in FullDanceShow and the step
    /// template otherwise (see InstantiateStepObjective); both templates are hidden so only the
    /// clones show.
    /// </summary>
    public DanceStepObjective m_referenceStepObjective;
    public DanceStepObjective m_referenceJudgeObjective;

    public Color m_starOffColour;
    public Color m_starOnColour;
    public GameObject m_starParticles;
    public GameObject m_starInnerGlow;

    [HideInInspector]
    public DanceStepObjective[] m_stepObjectives;
    [HideInInspector]
    public Image[] m_stars;
    public Match3Objectives.StarObjective Objective { get; set; }
    public bool ImmediateComplete { get; set; }
    public bool Complete { get; set; }
    /// <summary>
    /// Position of this star objective. It picks the multiplier label in FullDanceTraining and sets
    /// the multiplier in SetComplete as index + 2; for example, index 1 gives 3.
    /// </summary>
    public int StarObjectiveIndex { get; set; }

    public void InitialPopulate(Match3Objectives.StarObjective objective, int starObjectiveIndex, PlayerInventory playerInventory, bool showProgress)
    {
        Objective = objective;
        StarObjectiveIndex = starObjectiveIndex;

        m_referenceStepObjective.gameObject.SetActive(false);
        
        if (m_referenceJudgeObjective != null)
        {
            m_referenceJudgeObjective.gameObject.SetActive(false);
        }

        m_referenceStar.gameObject.SetActive(false);

        if (m_text != null)
        {
            m_text.gameObject.SetActive(false);
        }

        if (m_tick != null)
        {
            m_tick.gameObject.SetActive(false);
        }

        ParticleEffectManager effectManager = FindObjectOfType<ParticleEffectManager>();

        // FullDanceShow gets a single judge tile whatever the step count, while other loops get
        // one tile per step, so 4 steps give 4 tiles. Even with 1 tile, objective.m_steps[0] is
        // read, so the list needs at least one entry.
        bool fullDanceShowCoreLoop = GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow;
        int numSteps = fullDanceShowCoreLoop == false ? objective.m_steps.Count : 1;
 
        m_stepObjectives = new DanceStepObjective[numSteps];
        for (int i = 0; i < numSteps; ++i )
        {
            var stepObj = objective.m_steps[i];
            var danceStepObjective = InstantiateStepObjective();
            // With worldPositionStays false, the clone keeps the template's local layout values,
            // so it sits beside the template under the same parent.
            danceStepObjective.transform.SetParent(m_referenceStepObjective.transform.parent, false);
            danceStepObjective.gameObject.SetActive(true);
            m_stepObjectives[i] = danceStepObjective;
            danceStepObjective.InitialPopulate(stepObj, playerInventory, showProgress, starObjectiveIndex);

            if (showProgress == true && effectManager != null)
            {
                // In FullDanceShow the single tile gets the whole step list as a pool to re-roll
                // from and is registered under the star objective index. Otherwise each tile is
                // registered at its position in the whole dance: step 2 of an objective starting
                // at dance index 5 registers as bucket 7.
                if (fullDanceShowCoreLoop == true)
                {
                    danceStepObjective.SetObjectivePool(objective.m_steps);
                    effectManager.SetStepBucket(starObjectiveIndex, danceStepObjective.m_objectiveImage.gameObject);
                }
                else
                {
                    int globalStepIndex = i + objective.m_danceStartIndex;
                    effectManager.SetStepBucket(globalStepIndex, danceStepObjective.m_objectiveImage.gameObject);
                }
            }
        }

        switch (GameManager.Instance.CoreLoopType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                // One star per m_noofStars, each starting in the off colour until SetComplete
                // switches it on.
                m_stars = new Image[objective.m_noofStars];
                for (int i = 0; i < objective.m_noofStars; ++i)
                {
                    m_stars[i] = Instantiate(m_referenceStar);
                    m_stars[i].transform.SetParent(m_referenceStar.transform.parent, false);
                    m_stars[i].gameObject.SetActive(true);
                    m_stars[i].color = m_starOffColour;
                }
                break;

            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                //sunday dash rehearsal handling objective star meter
                if (m_text != null)
                {
                    m_text.gameObject.SetActive(true);
                    m_text.color = m_starOffColour;
                    // Labels match the multiplier SetComplete records: index 0 shows x2, 1 shows
                    // x3 and 2 shows x4. Any other index leaves the text as it was.
                    switch (starObjectiveIndex)
                    {
                        case 0: m_text.text = "x2"; break;
                        case 1: m_text.text = "x3"; break;
                        case 2: m_text.text = "x4"; break;
                    }

                }
                if (m_tick != null)
                {
                    m_tick.gameObject.SetActive(true);
                    m_tick.color = m_starOffColour;
                }
                
                break;

            case GameManager.CoreLoopTypeEnum.FullDanceShow:
                if (m_starTextHolder != null)
                {
                    m_starTextHolder.SetActive(false);
                }
                
                break;
        }       

        // The LayoutElement widths are multiplied by the tile count so the row widens with its
        // steps; a preferred width of 100 with 3 steps becomes 300. The current values are
        // multiplied, so calling InitialPopulate again on the same object scales them again.
        var layout = GetComponent<LayoutElement>();
        if(layout != null)
        {
            layout.minWidth *= numSteps;
            layout.preferredWidth *= numSteps;
            layout.flexibleWidth *= numSteps;
        }

        return;
    }
    /// <summary>
    /// Uses the same core-loop test as InitialPopulate. FullDanceShow therefore needs
    /// m_referenceJudgeObjective assigned, even though InitialPopulate only hides it when it is
    /// non-null.
    /// </summary>
    DanceStepObjective InstantiateStepObjective()
    {
        if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            return Instantiate(m_referenceJudgeObjective);
        }
        else
        {
            return Instantiate(m_referenceStepObjective);
        }
    }

    public void SetImmediateComplete()
    {
        ImmediateComplete = true;
    }

    /// <summary>
    /// Marks the objective done, plays the achievement sound, switches every created star, label
    /// and tick to the on colour, and records the fan multiplier.
    /// </summary>
    public void SetComplete()
    {
        Complete = true;
        AkSoundEngine.SetSwitch ("PitchedSound", "Objective_Achieve", WwiseAudioEvent.DefaultSoundObject);
        AkSoundEngine.PostEvent ("ui_ECL_match3_pitchedSound", WwiseAudioEvent.DefaultSoundObject);

        if (m_stars != null)
        {
            for (int i = 0; i < m_stars.Length; i++)
            {
                m_stars[i].color = m_starOnColour;
                // The shared particle and glow objects are turned on only when at least one star
                // was created, which happens only in SingleMoveTraining.
                m_starParticles.gameObject.SetActive(true);
                m_starInnerGlow.gameObject.SetActive(true);
            }
        }
        if (m_text != null)
        {
            m_text.color = m_starOnColour;
        }

        if (m_tick != null)
        {
            m_tick.color = m_starOnColour;
        }
        
        var coreLoopScores = GameManager.Instance.m_coreLoopScoreData;

        // The multiplier is index + 2 (0 gives 2, 1 gives 3, 2 gives 4), except that an objective
        // with exactly 3 stars always gives 4. The stored value only ever rises.
        int stars = StarObjectiveIndex + 2;
        if(Objective.m_noofStars == 3)
        {
            stars = 4;
        }

        //Update the rehearsal multiplier with the max resulting value//
        if(coreLoopScores.m_rehearsalFanMultiplier < stars)
        {
            coreLoopScores.m_rehearsalFanMultiplier = stars;            
        }
    }

    void OnDestroy()
    {
        //Destory all the step objectives we instantiated
        foreach (DanceStepObjective stepObjective in m_stepObjectives)
        {
            Destroy(stepObjective.gameObject);
        }

        //Destroy any stars that we've instantiated
        foreach (Image star in m_stars)
        {
            Destroy(star.gameObject);
        }

        // Clearing the arrays drops the references to the objects just destroyed.
        m_stepObjectives = null;
        m_stars = null;
    }
}
