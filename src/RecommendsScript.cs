/*
 * Scores a costume recipe against a level's objectives so it can be recommended. RateBonuses picks
 * the bonus list for the player's current dress level, sums RateBonus over it and scales the total
 * by rarity. RateBonus turns each bonus type into a number and uses MoveBonus for tile bonuses,
 * weighting a move by whether and where it appears in the star objectives. All weights come from
 * the serialized RecommendsParameters, and every log call is guarded by Logging, so message
 * strings are only built when it is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weights for one tile move, chosen in MoveBonus by where the move sits in the objectives; the
/// chosen weight is then multiplied by the bonus amount.
/// </summary>
[Serializable]
public class RecommendTileParameters
{
    /// <summary>
    /// Used for a move that is in no objective and of which the fan level manager reports zero,
    /// with QuickstepHopScotch exempt; it defaults to 0.
    /// </summary>
    public float m_notObtained;
    /// <summary>
    /// m_star1 and m_star2 apply when the earliest objective using the move is the first or second;
    /// m_startingShow applies in a full dance show when the move is the first step of an objective.
    /// </summary>
    public float m_star1 = 3;
    public float m_star2 = 2;
    public float m_startingShow = 2;
    /// <summary>
    /// Used when the earliest objective is the third or later, and in a full dance show for a move
    /// that appears only after the first step.
    /// </summary>
    public float m_objective = 1;
    /// <summary>
    /// Added once for each occurrence beyond the first, so a move used three times adds 2 * 0.25 =
    /// 0.5.
    /// </summary>
    public float m_otherObjectives = .25f;
    /// <summary>
    /// For a move in no objective that the player already has, and always for QuickstepHopScotch in
    /// that case.
    /// </summary>
    public float m_obtained = .25f;
}

[Serializable]
public class RecommendBoostParameters
{
    public int m_amountFromAccessory = 1;
    public int m_amountFromAmulet = 1;
    public int m_amountFromShoes = 1;
    public int m_amountFromMakeup = 1;
    public int m_amountFromHair = 1;
}

[Serializable]
public class RecommendsParameters
{
    /// <summary>
    /// Tile bonuses use m_tileBonusParameters and tile multipliers use m_multiplierBonusParameters,
    /// so the same move can be weighted differently for each.
    /// </summary>
    public RecommendTileParameters m_tileBonusParameters;
    public RecommendTileParameters m_multiplierBonusParameters;

    public RecommendBoostParameters m_recommendBoosts;

    /// <summary>
    /// Rating per extra move granted; a Moves bonus of 2 rates 2 * 3 = 6.
    /// </summary>
    public float m_extraMoves = 3;
    /// <summary>
    /// Rating per unit above 100 for FanBonusMultiplier; 120 rates (120 - 100) * 1 = 20.
    /// </summary>
    public float m_extraFans = 1;

    /// <summary>
    /// Base rating for each bomb in a SpecialBombs bonus; vertical and horizontal bombs both count
    /// as line bombs.
    /// </summary>
    public float m_lineBomb = 2;
    public float m_cornerBomb = 2;
    public float m_colourBomb = 2;
    
    /// <summary>
    /// Extra rating for a bomb that spawns next to the previous booster, chosen by the pair of
    /// types; each mixed pair uses one value for both orders.
    /// </summary>
    public float m_lineLineExtra = 1;
    public float m_cornerCornerExtra = 1.5f;
    public float m_colourColourExtra = 3;

    public float m_lineCornerExtra = 2;
    public float m_lineColourExtra = 2;
    public float m_cornerColourExtra = 2;

    /// <summary>
    /// Scale the summed rating in RateBonuses; Common and any other rarity keep a multiplier of 1.
    /// </summary>
    public float m_rareBonusMultiplier = 2f;
    public float m_legendaryBonusMultiplier = 3f;

    public string m_defaultShoes = "SHOES34";
    public string m_defaultAmulet = "AMULET5";
    public string m_defaultAccessory = "";
    public string m_defaultMakeup = "MAKEUP7";
    public string m_defaultFemaleHair = "HAIR1";
    public string m_defaultMaleHair = "HAIRM1";
}

public class RecommendsScript : MonoBehaviour
{
    [SerializeField] public RecommendsParameters m_recommendsParameters;
    
    public bool Logging {get;set;}
    
    /// <summary>
    /// Searches every step of every star objective for moveType, counting matches and recording a
    /// stage that picks the weight. In a full dance show the stage is -1 once the move is the first
    /// step of any objective, and 2 if it appears only later; otherwise it is the lowest objective
    /// index containing the move.
    /// </summary>
    float MoveBonus(RecommendTileParameters tileParameters, Match3Objectives.ObjectiveList objectives, PlayerInventory playerInventory, DanceScript.MoveType moveType, float bonusAmount)
    {
        float rating = 0;
        int objectiveCount = 0;
        // Int32.MaxValue stands for not found, which also lets the non-show search keep the
        // minimum index.
        int objectiveStage = Int32.MaxValue;
        if (objectives.m_coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            for (int stepIndex = 0; stepIndex < objectives.m_starObjectives.Count; ++stepIndex)
            {
                for (int moveIndex = 0; moveIndex < objectives.m_starObjectives[stepIndex].m_steps.Count; ++moveIndex)
                {
                    if (moveType == objectives.m_starObjectives[stepIndex].m_steps[moveIndex].m_moveType)
                    {
                        ++objectiveCount;
                        if (moveIndex == 0)
                        {
                            // -1 is kept once set, because the else branch below never overwrites
                            // it.
                            objectiveStage = -1;
                        }
                        else if (objectiveStage != -1)
                        {
                            // 2 falls into the default case, so moves found only in later steps of
                            // a full dance show get m_objective.
                            objectiveStage = 2;
                        }
                    }
                }
            }
        }
        else
        {
            for (int stepIndex = 0; stepIndex < objectives.m_starObjectives.Count; ++stepIndex)
            {
                for (int moveIndex = 0; moveIndex < objectives.m_starObjectives[stepIndex].m_steps.Count; ++moveIndex)
                {
                    if (moveType == objectives.m_starObjectives[stepIndex].m_steps[moveIndex].m_moveType)
                    {
                        ++objectiveCount;
                        // Keeps the earliest objective; for example, a move in objectives 2 and 0
                        // ends with stage 0 and gets m_star1.
                        if (stepIndex < objectiveStage)
                        {
                            objectiveStage = stepIndex;
                        }
                    }
                }
            }
        }

        switch(objectiveStage)
        {
            case -1:
                rating = tileParameters.m_startingShow;
                if (Logging) Log( "  Move " + moveType + " = A Judge's first Objective.\n");
                break;
            case 0:
                rating = tileParameters.m_star1;
                if (Logging) Log( "  Move " + moveType + " = 1st Objective.\n");
                break;
            case 1:
                rating = tileParameters.m_star2;
                if (Logging) Log( "  Move " + moveType + " = 2nd Objective.\n");
                break;
            case Int32.MaxValue:
                // For a move in no objective, the rating depends on whether the fan level manager
                // reports any quantity of it.
                int socialCount = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(moveType);
                if (socialCount == 0 && moveType != DanceScript.MoveType.QuickstepHopScotch)
                {
                    rating = tileParameters.m_notObtained;
                    if (Logging) Log( "  Move " + moveType + " = Unobtained non-objective.\n");
                    break;
                }
                else
                {
                    rating = tileParameters.m_obtained;
                    if (Logging) Log( "  Move " + moveType + " = Obtained non-objective.\n");
                    break;
                }
            default:
                rating = tileParameters.m_objective;
                if (Logging) Log( "  Move " + moveType + " = Normal Objective.\n");
                break;
        }

        // Example with default tile weights: a move found twice in objective 0 and once in
        // objective 3 has stage 0 and count 3, giving 3 + 0.25 * 2 = 3.5, and a bonus amount of 2
        // returns 7. The rating > 0 check keeps a zero weight at zero.
        if (objectiveCount > 1 && rating > 0)
        {
            rating += tileParameters.m_otherObjectives * (objectiveCount - 1);
            if (Logging) Log( "  Move " + moveType + " Adding " + (objectiveCount - 1) + " other instances of move." + "\n");
        }

        if (Logging) Log( "    Rating:"+rating + " * bonusAmount:"+bonusAmount + " = "+(rating * bonusAmount)  + "\n");
        return rating * bonusAmount;
    }
        
    /// <summary>
    /// Returns the rating for one bonus; None, Score, DanceMove and CrossWardrobeFans add nothing,
    /// as does any type not listed.
    /// </summary>
    float RateBonus(CostumeBonus costumeBonus, PlayerInventory playerInventory, Match3Objectives.ObjectiveList objectives)
    {
        float rating = 0f;
        switch (costumeBonus.m_bonus)
        {
            case CostumeBonusType.None:
            {
                break;
            }
            case CostumeBonusType.Tile1:
            case CostumeBonusType.Tile2:
            case CostumeBonusType.Tile3:
            case CostumeBonusType.Tile4:
            case CostumeBonusType.Tile5:
            case CostumeBonusType.Tile6:
                {
                    if (Logging) Log("Tile Bonus:\n");
                    // The tile slot is mapped to a concrete move for the objectives' dance type
                    // before it is rated.
                    DanceScript.MoveType moveType = DanceScript.CostumeBonusTypeToMoveType(costumeBonus.m_bonus, objectives.m_danceType);
                    rating += MoveBonus(m_recommendsParameters.m_tileBonusParameters, objectives, playerInventory, moveType, costumeBonus.m_bonusAmount);
                }
                break;
            case CostumeBonusType.Tile1Multiplier:
            case CostumeBonusType.Tile2Multiplier:
            case CostumeBonusType.Tile3Multiplier:
            case CostumeBonusType.Tile4Multiplier:
            case CostumeBonusType.Tile5Multiplier:
            case CostumeBonusType.Tile6Multiplier:
                {
                    if (Logging) Log("Tile Multiplier:\n");
                    DanceScript.MoveType moveType = DanceScript.CostumeBonusTypeToMoveType(costumeBonus.m_bonus, objectives.m_danceType);
                    rating += MoveBonus(m_recommendsParameters.m_multiplierBonusParameters, objectives, playerInventory, moveType, costumeBonus.m_bonusAmount);
                }
                break;
            case CostumeBonusType.Moves:
                rating += m_recommendsParameters.m_extraMoves * costumeBonus.m_bonusAmount;
                if (Logging) Log( "ExtraMoves:"+costumeBonus.m_bonusAmount + " Rating=" + rating + "\n");
                break;
            case CostumeBonusType.Score:
                break;
            case CostumeBonusType.DanceMove:
                break;
            case CostumeBonusType.FanBonusMultiplier:
                // Amounts below 100 give a negative rating.
                rating += (costumeBonus.m_bonusAmount - 100) * m_recommendsParameters.m_extraFans;
                if (Logging) Log( "Fans:"+costumeBonus.m_bonusAmount + " Rating=" + rating + "\n");
                break;
            case CostumeBonusType.CrossWardrobeFans:
                break;
            case CostumeBonusType.SpecialBombs:
            {
                if (costumeBonus.m_dressBoosterBombs != null)
                {
                    // Starts as Nothing, so the first booster gets no pair extra even if a spawn
                    // flag is set.
                    Booster.BoosterType lastBombType = Booster.BoosterType.Nothing;
                    foreach (Booster b in costumeBonus.m_dressBoosterBombs)
                    {
                        bool adjacent = false;
                        float bombRating = 0f;
                        switch (b.m_booster)
                        {
                            case Booster.BoosterType.VerticalBomb:
                            case Booster.BoosterType.HorizontalBomb:
                                bombRating += m_recommendsParameters.m_lineBomb;
                                // Any one of the four spawn flags counts as adjacent to the
                                // previous booster.
                                if (b.m_spawnAbovePrevious || b.m_spawnBelowPrevious || b.m_spawnLeftPrevious || b.m_spawnRightPrevious)
                                {
                                    adjacent = true;
                                    switch (lastBombType)
                                    {
                                        case Booster.BoosterType.VerticalBomb:
                                        case Booster.BoosterType.HorizontalBomb:
                                            bombRating += m_recommendsParameters.m_lineLineExtra;
                                            break;
                                        case Booster.BoosterType.CornerBomb:
                                            bombRating += m_recommendsParameters.m_lineCornerExtra;
                                            break;
                                        case Booster.BoosterType.ColourBomb:
                                            bombRating += m_recommendsParameters.m_lineColourExtra;
                                            break;
                                    }
                                }
                                break;
                            case Booster.BoosterType.CornerBomb:
                                bombRating += m_recommendsParameters.m_cornerBomb;
                                if (b.m_spawnAbovePrevious || b.m_spawnBelowPrevious || b.m_spawnLeftPrevious || b.m_spawnRightPrevious)
                                {
                                    adjacent = true;
                                    switch (lastBombType)
                                    {
                                        case Booster.BoosterType.VerticalBomb:
                                        case Booster.BoosterType.HorizontalBomb:
                                            bombRating += m_recommendsParameters.m_lineCornerExtra;
                                            break;
                                        case Booster.BoosterType.CornerBomb:
                                            bombRating += m_recommendsParameters.m_cornerCornerExtra;
                                            break;
                                        case Booster.BoosterType.ColourBomb:
                                            bombRating += m_recommendsParameters.m_cornerColourExtra;
                                            break;
                                    }
                                }
                                break;
                            case Booster.BoosterType.ColourBomb:
                                bombRating += m_recommendsParameters.m_colourBomb;
                                if (b.m_spawnAbovePrevious || b.m_spawnBelowPrevious || b.m_spawnLeftPrevious || b.m_spawnRightPrevious)
                                {
                                    adjacent = true;
                                    switch (lastBombType)
                                    {
                                        case Booster.BoosterType.VerticalBomb:
                                        case Booster.BoosterType.HorizontalBomb:
                                            bombRating += m_recommendsParameters.m_lineColourExtra;
                                            break;
                                        case Booster.BoosterType.CornerBomb:
                                            bombRating += m_recommendsParameters.m_cornerColourExtra;
                                            break;
                                        case Booster.BoosterType.ColourBomb:
                                            bombRating += m_recommendsParameters.m_colourColourExtra;
                                            break;
                                    }
                                }
                                break;
                        }
                        rating += bombRating;
                        if (Logging) Log("Bomb:"+b.m_booster + " Adjacent:"+adjacent + " BombRating=" + bombRating + " Rating=" + rating + "\n");
                        // Every booster becomes the previous type, including types not rated here,
                        // so a bomb after one of those gets no pair extra. Example with defaults:
                        // a corner bomb, then a colour bomb flagged as spawning above it, rate 2
                        // and then 2 + 2 = 4, for 6 in all.
                        lastBombType = b.m_booster;
                    }
                }
                break;
            }
        }
        return rating;
    }

    /// <summary>
    /// Returns 0 for a null recipe; otherwise it rates the bonus list for the dress level the
    /// player's quantity reaches, sums it and multiplies by the rarity weight.
    /// </summary>
    public float RateBonuses(PlayerInventory playerInventory, string itemId, ClothingRecipe dressRecipe, Match3Objectives.ObjectiveList objectives)
    {
        if (dressRecipe == null) return 0f;
        int dressQuantity = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(playerInventory, itemId);
        DressLevelManager.DressLevel dressLevelData = BRIBERO.Singleton<DressLevelManager>.Instance.GetLevelForQuantity(dressQuantity, dressRecipe.m_rarity);

        // Level L maps to index L - 1, and level 0 or below maps to index 0; the index is then
        // clamped to the last entry, so level 5 with three entries uses index 2.
        int dressLevel = dressLevelData.m_level <= 0 ? 0 : dressLevelData.m_level - 1;
        if (Logging) Log("=== Rating:"+itemId + " Quantity:"+dressQuantity + " Level:"+dressLevelData.m_level + "===\n");
        float rating = 0;
        // A recipe with no level bonuses rates 0, which the rarity multiplier leaves at 0.
        if (dressRecipe.m_levelBonuses != null && dressRecipe.m_levelBonuses.Length > 0)
        {
            if (dressLevel >= dressRecipe.m_levelBonuses.Length)
            {
                dressLevel = dressRecipe.m_levelBonuses.Length - 1;
            }
            CostumeLevelBonuses levelBonuses = dressRecipe.m_levelBonuses[dressLevel];
            List<CostumeBonus> bonuses = levelBonuses.m_bonuses;
            if (bonuses != null && bonuses.Count > 0)
            {
                for (int j = 0; j < bonuses.Count; j++)
                {
                    rating += RateBonus(bonuses[j], playerInventory, objectives);
                }
            }
        }
        
        float rarityMultiplier = 1f;
        switch (dressRecipe.m_rarity)
        {
            case ItemRarity.Common:
                break;
            case ItemRarity.Rare:
                rarityMultiplier = m_recommendsParameters.m_rareBonusMultiplier;
                break;
            case ItemRarity.Legendary:
                rarityMultiplier = m_recommendsParameters.m_legendaryBonusMultiplier;
                break;
        }

        // Example with defaults: bonuses summing to 6 on a Rare recipe give 6 * 2 = 12.
        rating *= rarityMultiplier;
        
        if (Logging) 
        {
            if (rarityMultiplier != 1.0f) Log("  Rarity bonus: *" + rarityMultiplier);
            Log ("=== Total Rating for " + itemId + " = "+ rating+"===\n");
        }
        return rating;
    }

    void Log(string toLog)
    {
    }
}
