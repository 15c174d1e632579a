/*
 * Picks the session's dance from the female character's equipped dress and registers that dance's
 * animation scene. SetupDanceBasedOnDress looks up the clothing id in the linked customisation
 * data and falls back to Quickstep when the id is not found. A forced dance from the match-3
 * objectives overrides the result. It then has objectives chosen for three core loop types, maps
 * the dance to its animation scene name and stores that name in the DANCE_ANIMS_SCENE scene
 * variable.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DanceBasedOnDress : MonoBehaviour
{
    [Inject]
    PlayerProfile m_playerProfile;

    [Inject]
    PlayerInventory m_playerInventory;

    [Inject]
    Match3Objectives m_match3Objectives;

    public CharacterCustomisationLink m_characterCustomisation;
    ClothingDataInterface m_clothingData;

    public void SetupDanceBasedOnDress()
    {
        m_clothingData = m_characterCustomisation.Data.m_clothes;

        DanceScript.DanceType danceType = DanceScript.DanceType.Quickstep;
        ClothingRecipe clothingRecipe;
        if (m_clothingData.TryGetItem(m_playerProfile.FemaleCharacter.clothingId, out clothingRecipe))
            danceType = clothingRecipe.m_dance;
        
        DanceScript dancePrefab = BRIBERO.Singleton<GameManager>.Instance.m_dance;
        if (m_match3Objectives.m_forceDance 
            && m_match3Objectives.m_forcedDance != danceType
            )
        {
            danceType = m_match3Objectives.m_forcedDance;
        }
        m_match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.SingleMoveTraining);
        m_match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.FullDanceTraining);
        m_match3Objectives.ChooseObjectives(GameManager.CoreLoopTypeEnum.FullDanceShow);

        string danceAnimName = DanceScript.DanceToAnimSceneName(danceType);
        BRIBERO.Singleton<ScenePackageManager>.Instance.SetVariableScene("<DANCE_ANIMS_SCENE>", danceAnimName);
    }
}
