/*
 * Drives the first-time-user highlight on the dance rehearsal panel by restyling step cards, dance
 * star panels, hand pointers and a localized prompt. Each public entry starts a coroutine. The
 * coroutine resets the cards, stops if no moves remain, and waits until the match-3 grid is idle.
 * It then limits the match checker to dance-step checks. The highlight path locks board input and
 * stencils one card and one star. The suggestion path only pulses the extra objects and sets the
 * prompt's dance step variable. Both paths share the same top panel, grid script and localize
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Zenject;

/// <summary>
/// Dynamic FTUE helper.
/// This class is used to help add objects to setup special fx when playing the first two rehersal steps of each dance game.
/// \see EnableObjectGroup to see what stuff is swapped out.
/// </summary>
public class DynamicFtueHelper : MonoBehaviour
{
#region Private Variables

    /// <summary>
    /// Injected by Zenject; none of the code in this file reads it.
    /// </summary>
    [Inject] private Match3Objectives m_match3Objectives;
    [SerializeField] private Match3Script m_match3Script;
    [SerializeField] private List<GameObject> m_objectsToEnable;
    [SerializeField] private CoreTopPanelScript m_topPanelScript;
    /// <summary>
    /// Applied to the highlighted card's back and flare images and to the chosen star's panel, so
    /// those stand out against the rest of the board.
    /// </summary>
    [SerializeField] private Material m_ftueStencilledMaterial;
    [SerializeField] private FtueMatch3Checker m_match3Checker;
    /// <summary>
    /// Indexed by the result of DanceScript.DanceMoveToDanceMoveIndex, so the array order must
    /// follow the dance move index order.
    /// </summary>
    [SerializeField] private GameObject[] m_ftueHands;

    /// <summary>
    /// Its term is swapped and retranslated by both highlight paths; SetMoveTypeVariable also reads
    /// an I2Tags component from the same object.
    /// </summary>
    [SerializeField] private DynamicLocalize m_performDanceStepTags;

#endregion

/// <summary>
/// Highlights the tap step suggestion without showing the disco ball FTUE.
/// </summary>
    public void ShowSuggestionToTapDanceStep()
    {
        // Runs on the OffNodeCoroutine singleton rather than on this component, so the coroutine's
        // lifetime follows that host object and not this one.
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(SetupForDanceStepSuggestion());
    }

    /// <summary>
    /// Highlights the rehearsal card and tap step suggestion
    /// </summary>
    public void TryHighlightMatchingObjectiveAndStep()
    {
        // Started on this component, so disabling or destroying this object stops the highlight
        // mid-wait.
        StartCoroutine(SetupForHighlight());
    }

#region Private Methods

    /// <summary>
    /// Enables objects in list.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void EnableObjects(bool enable)
    {
        // A null list is tolerated, but every element must be non-null or SetActive throws.
        if (m_objectsToEnable != null)
        {
            for (int i = 0; i < m_objectsToEnable.Count; i++)
            {
                m_objectsToEnable[i].SetActive(enable);
            }
        }
    }

    private IEnumerator SetupForDanceStepSuggestion()
    {
        // The first pass refreshes the prompt right away, even when no moves remain.
        EnableTapStepSuggestion();
        if (m_topPanelScript.m_movesRemaining == 0)
        {
            yield break;
        }

        // Polls once per frame, so cards are judged only after the grid has settled.
        while (m_match3Script.m_gridState != Match3Script.GridState.Idle)
        {
            yield return null;
        }

        // Only dance-step checks stay on while the suggestion is showing.
        if(m_match3Checker != null)
        {
            m_match3Checker.TileMatchCheck = false;
            m_match3Checker.ThreatCheck = false;
            m_match3Checker.IncorrectTileMatchCheck = false;
            m_match3Checker.DanceStepCheck = true;
        }
        
        // Runs again after the grid settles, so the full cards and move types reflect the board
        // once the wait ends.
        EnableTapStepSuggestion();
    }

    /// <summary>
    /// Sets up the rehersal step highlight.
    /// </summary>
    IEnumerator SetupForHighlight()
    {
        StepTilesObjective[] stepTileCards = m_topPanelScript.m_stepTileObjectives;
        // Unlocks the board and clears every card's highlight before anything is chosen, so a
        // stopped or failed highlight leaves no stencil behind.
        EnableRehearsalCardFtue(stepTileCards, false);
         
        if(m_topPanelScript.m_movesRemaining == 0)
        {
            yield break;
        }

        while (m_match3Script.m_gridState != Match3Script.GridState.Idle)
        {
            yield return null;
        }

        if(m_match3Checker != null)
        {
            m_match3Checker.TileMatchCheck = false;
            m_match3Checker.ThreatCheck = false;
            m_match3Checker.IncorrectTileMatchCheck = false;
            m_match3Checker.DanceStepCheck = true;
        }

        if(m_topPanelScript != null)
        {
            DanceScript.MoveType moveType = DanceScript.MoveType.Spin;
            DanceStarObjective starToStencil = null;
            if (m_topPanelScript.m_danceObjective != null && m_topPanelScript.m_danceObjective.m_danceStarObjectives != null)
            {
                DanceStarObjective[] danceStarObjectives = m_topPanelScript.m_danceObjective.m_danceStarObjectives;
                // Every star's panel material is cleared, and the loop does not break, so the last
                // incomplete star whose first step is unlocked wins. Its first step's move type
                // becomes the move type to match.
                for (int i = 0; i < danceStarObjectives.Length; i++)
                {
                    danceStarObjectives[i].m_panelContainer.material = null;
                    if (!danceStarObjectives[i].Complete && danceStarObjectives[i].m_stepObjectives != null && danceStarObjectives[i].m_stepObjectives.Length > 0 && danceStarObjectives[i].m_stepObjectives[0].Unlocked)
                    {
                        starToStencil = danceStarObjectives[i];
                        moveType = starToStencil.m_stepObjectives[0].Objective.m_moveType;
                    }
                }
            }
            
            if(starToStencil != null)
            {
                bool success = true;
                StepTilesObjective foundStepCard = null;

                if (m_topPanelScript.m_stepTileObjectives != null)
                {
                    // Clears every card back first. The last card that matches the move type and
                    // is full and not greyed out is the one highlighted.
                    for (int i = 0; i < stepTileCards.Length; i++)
                    {
                        StepTilesObjective stepTileObjective = stepTileCards[i];
                        stepTileObjective.m_cardBackImage.material = null;
                        DanceScript.MoveType cardMoveType = stepTileObjective.GetObjective().m_moveType;
                        if (moveType == cardMoveType)
                        {
                            if (!stepTileObjective.IsGreyedOut() && stepTileObjective.IsFull())
                            {
                                foundStepCard = stepTileObjective;
                            }
                        }
                    }
                }

                if(foundStepCard != null)
                {
                    // Locks board input and every card button, and shows the extra objects. The
                    // found card's button is then re-enabled below, so it is the only tappable
                    // card.
                    EnableRehearsalCardFtue(stepTileCards, true);
                    int moveTypeInt = DanceScript.DanceMoveToDanceMoveIndex(moveType);
                    foundStepCard.m_cardBackImage.material = m_ftueStencilledMaterial;
                    foundStepCard.m_flareImage.material = m_ftueStencilledMaterial;
                    foundStepCard.m_button.enabled = true;
                    
                    starToStencil.m_panelContainer.material = m_ftueStencilledMaterial;
                    
                    // Only the two quickstep move types get their own prompt terms; every other
                    // type uses the generic rehearsal term.
                    if (foundStepCard.GetObjective().m_moveType == DanceScript.MoveType.QuickstepHopScotch)
                    {
                        m_performDanceStepTags.m_term = "DYNAMIC_REHEARSAL_FTUE_1";
                    }
                    else if (foundStepCard.GetObjective().m_moveType == DanceScript.MoveType.QuickstepSpin)
                    {
                        m_performDanceStepTags.m_term = "DYNAMIC_REHEARSAL_FTUE_2";
                    }
                    else
                    {
                        m_performDanceStepTags.m_term = "DYNAMIC_REHEARSAL_FTUE";
                    }
                    
                    m_performDanceStepTags.DoTranslation();
                    
                    // Only the upper bound is checked; an index past the end shows no hand.
                    if (moveTypeInt < m_ftueHands.Length)
                    {
                        m_ftueHands[moveTypeInt].SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With enable true it locks the board (no input, no sparkle, no card buttons) and shows the
    /// extra objects. With false it restores all of these. Either way it hides every hand and
    /// clears card back materials and flares.
    /// </summary>
    private void EnableRehearsalCardFtue(StepTilesObjective[] stepTileCards, bool enable)
    {
        for (int i = 0; i < stepTileCards.Length; i++)
        {
            StepTilesObjective stepTileObjective = stepTileCards[i];
            stepTileObjective.m_cardBackImage.material = null;
            stepTileObjective.m_flareImage.enabled = false;
            stepTileObjective.m_flareText.enabled = false;
            // Sets each card's DontShowFinger to the enable flag and clears
            // m_ftueFingerEventShown, which this file also resets before a suggestion.
            stepTileObjective.DontShowFinger = enable;
            stepTileObjective.m_ftueFingerEventShown = false;
            stepTileObjective.m_button.enabled = !enable;
        }

        for (int i = 0; i < m_ftueHands.Length; i++)
        {
            m_ftueHands[i].SetActive(false);
        }

        m_match3Script.EnableInput(!enable);
        m_match3Script.EnableTileSparkling(!enable);
        EnableObjects(enable);
    }

    private void EnableTapStepSuggestion()
    {
        StepTilesObjective[] stepTileCards = m_topPanelScript.m_stepTileObjectives;
        List<DanceScript.MoveType> moveTypes = new List<DanceScript.MoveType>();
        bool pulsateEnabled = false;

        //Reset first..
        if(m_topPanelScript.m_movesRemaining != 0)
        {
            // Cards are scanned only while moves remain, so with zero moves pulsateEnabled stays
            // false and the objects are hidden.
            for(int i = 0; i < stepTileCards.Length; i++)
            {
                StepTilesObjective stepTileObjective = stepTileCards[i];
                stepTileObjective.m_ftueFingerEventShown = false;
                // pulsateEnabled is true exactly when some card is full, and then moveTypes has at
                // least one entry, which the fallback below relies on.
                pulsateEnabled |= stepTileObjective.IsFull();
                if(stepTileObjective.IsFull())
                {
                    moveTypes.Add(stepTileObjective.GetObjective().m_moveType);
                }
            }
        }

        bool foundDance = false;
        DanceScript.MoveType typeToUse = DanceScript.MoveType.QuickstepHopScotch;
        if (m_topPanelScript.m_danceObjective != null && m_topPanelScript.m_danceObjective.m_danceStarObjectives != null)
        {
            DanceStarObjective[] danceStarObjectives = m_topPanelScript.m_danceObjective.m_danceStarObjectives;
            // Picks the first qualifying star whose steps include a full card's move type. For
            // example, with full cards of Spin and QuickstepSpin, star 0 complete and star 1 steps
            // HopScotch then QuickstepSpin, QuickstepSpin is chosen. A star with no match lets the
            // search go on to the next star.
            for (int i = 0; i < danceStarObjectives.Length; i++)
            {
                if (!danceStarObjectives[i].Complete && danceStarObjectives[i].m_stepObjectives != null && danceStarObjectives[i].m_stepObjectives.Length > 0 
                    && danceStarObjectives[i].m_stepObjectives[0].Unlocked)
                {
                    DanceStarObjective starToStencil = danceStarObjectives[i];

                    for (int j = 0; j < starToStencil.m_stepObjectives.Length; j++)
                    {
                        DanceStepObjective stepObjective = starToStencil.m_stepObjectives[j];
                        if (moveTypes.Contains(stepObjective.Objective.m_moveType))
                        {
                            typeToUse = stepObjective.Objective.m_moveType;
                            foundDance = true;
                            break;
                        }
                    }
                }

                if (foundDance)
                {
                    break;
                }
            }
        }

        if (foundDance)
        {
            SetMoveTypeVariable(typeToUse);
        }
        else if (pulsateEnabled)
        {
            // With no star match, the first full card's move type is used.
            SetMoveTypeVariable(moveTypes[0]);
        }

        // The term is always the training prompt, whether or not a variable was set.
        m_performDanceStepTags.m_term = "DYNAMIC_TRAINING_FTUE";
        m_performDanceStepTags.DoTranslation();
        EnableObjects(pulsateEnabled);
    }

    private void SetMoveTypeVariable(DanceScript.MoveType moveType)
    {
        // Without an I2Tags component, the prompt is retranslated with no DANCE_STEP variable set.
        I2Tags localizeTags = m_performDanceStepTags.GetComponent<I2Tags>();
        if (localizeTags != null)
        {
            if (moveType == DanceScript.MoveType.QuickstepHopScotch)
            {
                localizeTags.SetVariable("DANCE_STEP", "DANCE_MOVE_QUICKSTEP_COLOUR_01", true);
            }
            else if (moveType == DanceScript.MoveType.QuickstepSpin)
            {
                localizeTags.SetVariable("DANCE_STEP", "DANCE_MOVE_QUICKSTEP_COLOUR_02", true);
            }
            else
            {
                // Every move type other than QuickstepSpin maps to the same term as
                // QuickstepHopScotch.
                localizeTags.SetVariable("DANCE_STEP", "DANCE_MOVE_QUICKSTEP_COLOUR_01", true);
            }
        }
    }
#endregion
}
