/*
 * Picks a judge comment from the current costume's bonuses. For each term, the amounts of its
 * listed CostumeBonusTypes are summed, and the term qualifies when the sum falls inside its
 * half-open range. One qualifying term is picked at random, then one of its strings, which is
 * localised. If no term qualifies or the picked string is empty, the result is null.
 */
using UnityEngine;
using Zenject;

public class Judge1Script : JudgeSecondCommentScript
{
    [System.Serializable]
    public class Judge1Term
    {
        public CostumeBonusType[] m_bonusTypes;
        public int m_lowThresholdInc;
        public int m_highThresholdExc;
        public string[] m_terms;
    }
    public Judge1Term[] m_terms;
    public I2Tags m_i2Tags;
    public CharacterCustomisation m_character;

	[Inject]
	PlayerProfile m_playerProfile;

	[Inject]
	PlayerInventory m_playerInventory;

	public override string GetComment()
    {
        // Indices of the qualifying terms are packed at the front, and only the first
        // qualifyingIndexCount entries are valid.
        int[] qualifyingIndex = new int[m_terms.Length];
        int qualifyingIndexCount = 0;
        for (int i = 0; i < m_terms.Length; ++i)
        {
            var term = m_terms[i];

            int multiplier = 0;
            
            foreach(var costumeBonusType in term.m_bonusTypes)
            {
                int r = Evaluate(costumeBonusType);                
                multiplier += r;
            }
            // The low bound is inclusive and the high bound exclusive: with low 2 and high 5, sums
            // of 2, 3 and 4 qualify but 5 does not.
            if(multiplier >= term.m_lowThresholdInc && multiplier < term.m_highThresholdExc)
            {
                qualifyingIndex[qualifyingIndexCount++] = i;
            }            
        }

		if (qualifyingIndexCount == 0)
        {
            return null;
        }

        int fg = Random.Range(0, qualifyingIndexCount);
        int f = qualifyingIndex[fg];
        var t = m_terms[f];


        int j = Random.Range(0, t.m_terms.Length);
        string tt = t.m_terms[j];
        if(string.IsNullOrEmpty(tt))
        {
            return null;
        }
        string translate = DynamicLocalize.Translate(tt, m_i2Tags);
        return translate;
    }

    /// <summary>
    /// Returns 0 when the worn clothing has no recipe. The dress level is reduced by one before it
    /// is passed to the recipe, and 0 or below maps to 0, so level 3 becomes 2 and level 0 stays 0.
    /// </summary>
    int Evaluate(CostumeBonusType bonusType)
    {
        CharacterData data = m_character.m_currentCharacterInfo;

        ClothingRecipe clothingRecipe = m_character.GetClothingRecipe(data.clothingId);
        if (clothingRecipe == null)
        {
            return 0;
        }

        var dressLevel = DressLevelManager.Instance.GetLevel(m_playerInventory, m_playerProfile.FemaleCharacter.clothingId, clothingRecipe.m_rarity);
        
        int level = dressLevel.m_level <= 0 ? 0 : dressLevel.m_level - 1;

        int amount = 0;
        switch(bonusType)
        {
            // For SpecialBombs the boosters the recipe grants at this level are counted, rather
            // than a bonus amount being read.
            case CostumeBonusType.SpecialBombs:
                var boosterList = clothingRecipe.GetBoosterList(level, bonusType, 0);                
                amount = boosterList.Count;
                break;
            
            case CostumeBonusType.Tile1:
            case CostumeBonusType.Tile2:
            case CostumeBonusType.Tile3:
            case CostumeBonusType.Tile4:
            case CostumeBonusType.Tile5:
            case CostumeBonusType.Tile1Multiplier:
            case CostumeBonusType.Tile2Multiplier:
            case CostumeBonusType.Tile3Multiplier:
            case CostumeBonusType.Tile4Multiplier:
            case CostumeBonusType.Tile5Multiplier:

                var scoreData = GameManager.Instance.m_sundayShowScoreData;
                // While m_danceDone is empty, every tile bonus counts as 0, so terms built only on
                // tile bonuses can qualify only if their range includes 0.
                if (scoreData.m_danceDone.Count == 0)
                {
                    amount = 0;
                }
                else //you have to be in/through the show for these boosters to have an effect
                {
                    amount = clothingRecipe.GetBonusAmount(level, bonusType, 0);
                }

                break;

            default:
                amount = clothingRecipe.GetBonusAmount(level, bonusType, 0);
                break;
        }

        return amount;
    }
}
