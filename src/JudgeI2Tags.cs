/*
 * Supplies values for localization tags: each method appends one piece of text about the current
 * show to the given StringBuilder. The dance comes from the objective list for the current core
 * loop type. The most used move comes from the show score data. The dress comes from the female
 * character's clothing recipe name, translated through DynamicLocalize.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using Zenject;
using System.Text;


public class JudgeI2Tags : MonoBehaviour {

    [Inject]
    Match3Objectives m_match3Objectives;

    [Inject]
    private PlayerProfile m_playerProfile;
    
    public CharacterCustomisation m_character;
    public I2Tags m_i2Tags;
    public void I2Dance(string variable, StringBuilder builder)
    {
        Match3Objectives.ObjectiveList match3 = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
        DanceScript.DanceType danceType = match3.m_danceType;
  
        string danceName = DanceScript.DanceToDanceName(danceType);
        builder.Append(danceName);
    }
    
    /// <summary>
    /// For each move in m_movesDone, counts how often it appears in m_danceDone and keeps the first
    /// move with the highest count. For example, m_movesDone [A, B] with m_danceDone [B, A, B]
    /// gives B. If nothing matches, the first done move stays. If either list is empty, it uses the
    /// first move of the current objective list, or QuickstepHopScotch when that list is empty too.
    /// </summary>
    public void I2MostUsedMove(string variable, StringBuilder builder)
    {
        DanceScript.MoveType move = DanceScript.MoveType.QuickstepHopScotch;

        // look through the moves the player did and find the most common one
        SundayShowScoreData showData = GameManager.Instance.m_sundayShowScoreData;
        if (showData.m_danceDone.Count > 0 && showData.m_movesDone.Count > 0)
        {
            move = showData.m_movesDone[0]; // initial value
            int maxDanceCount = 0;
            foreach (DanceScript.MoveType currentMove in showData.m_movesDone)
            {
                int currentCount = 0;
                foreach (DanceScript.MoveType compareMove in showData.m_danceDone)
                {
                    if (compareMove == currentMove)
                    {
                        currentCount++;
                    }
                    if (currentCount > maxDanceCount)
                    {
                        maxDanceCount = currentCount;
                        move = currentMove;
                    }
                }
            }

        } else {
            // just gets the move for current show dance.
            Match3Objectives.ObjectiveList myList = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
            DanceScript.DanceType danceType = myList.m_danceType;
            
            List<DanceScript.MoveType> m_moveList = myList.m_moves;
            if (m_moveList != null && m_moveList.Count > 0)
            {
                int indexQueue = UnityEngine.Random.Range(0, m_moveList.Count);
                move = m_moveList[0];
            }
        }

        
        string moveName = DanceScript.DanceMoveToDanceMoveName(move);
        builder.Append(moveName);
    }
    
    
    /// <summary>
    /// Appends nothing when no clothing recipe matches the character's clothing id.
    /// </summary>
    public void I2Dress(string variable, StringBuilder builder)
    {       
        CharacterData femalePlayerData = m_playerProfile.FemaleCharacter;
        ClothingRecipe clothingRecipe = m_character.GetClothingRecipe(femalePlayerData.clothingId);
        if (clothingRecipe == null)
        {
            return;
        }
        string itemToken = clothingRecipe.m_name;
        
        string translatedItem = DynamicLocalize.Translate(itemToken, m_i2Tags);
        builder.Append(translatedItem);
    }
}
