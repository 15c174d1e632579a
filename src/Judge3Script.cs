/*
 * Picks a judge comment from the character's current look. Each term names a TermReason, which
 * Evaluate tests against the worn makeup, accessory and amulet IDs and their recipes. One passing
 * term is picked at random, then one of its strings, which is localised; the result is null when
 * no term passes or the string is empty. IDs listed in m_blankItems count as wearing nothing.
 */
using UnityEngine;

public class Judge3Script : JudgeSecondCommentScript
{
    [System.Serializable]
    public class Judge3Term
    {
        public TermReason m_reason;

        public string[] m_terms;
     }
    public Judge3Term[] m_terms;
    public I2Tags m_i2Tags;

    public CharacterCustomisation m_character;

    public enum TermReason
    {
        RecommendedMakeup,
        RecommendedEarring,
        PaidMakeup,
        PaidAccessory,
        NoMakeup,
        NoAccessory
    }

    public string[] m_blankItems;

    public override string GetComment()
    {
        int[] qualifyingIndex = new int[m_terms.Length];
        int qualifyingIndexCount = 0;
        for (int i = 0; i < m_terms.Length; ++i)
        {
            var term = m_terms[i];

            if (Evaluate(term.m_reason) == true)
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
        
        if (string.IsNullOrEmpty(tt))
        {
            return null;
        }

        string translate = DynamicLocalize.Translate(tt, m_i2Tags);

        return translate;
    }

    bool Evaluate(TermReason reason)
    {
        CharacterData data = m_character.m_currentCharacterInfo;

        switch (reason)
        {
            // Both recommended reasons break out to the final false, so they never pass.
            case TermReason.RecommendedMakeup: //fall through
            case TermReason.RecommendedEarring:
                break;
            
            // Passes only when non-blank makeup is worn and its recipe has a hard currency cost
            // above 0.
            case TermReason.PaidMakeup:
                if(IsBlankItem(data.makeupId) == false)
                {
                    var recipe = m_character.GetMakeupRecipe(data.makeupId);
                    if (recipe != null && recipe.m_hardCurrencyCost > 0)
                    {
                        return true;
                    }
                }
                break;

            // Passes if any accessory or the amulet has a hard currency cost. The amulet is
            // checked only when the accessory list is not null.
            case TermReason.PaidAccessory:
                if(data.accessoryIds != null)
                {
                    for(int i = 0; i < data.accessoryIds.Count; ++i)
                    {
                        var recipe = m_character.GetAccessoryRecipe(data.accessoryIds[i]);
                        if (recipe != null && recipe.m_hardCurrencyCost > 0)
                        {
                            return true;
                        }
                    }

                    var amulet = m_character.GetAmuletRecipe(data.amuletId);
                    if(amulet != null && amulet.m_hardCurrencyCost > 0)
                    {
                        return true;
                    }
                }
                break;

            // No makeup means either a blank ID or an ID with no makeup recipe.
            case TermReason.NoMakeup:
                if (IsBlankItem(data.makeupId) == true)
                {
                    return true;
                }

                var makeup = m_character.GetMakeupRecipe(data.makeupId);
                if(makeup == null)
                {
                    return true;
                }
                break;

            // Any amulet that has a recipe rules this reason out; an amulet ID without a recipe
            // counts as no amulet. After that, a null or empty accessory list, or one holding only
            // blank IDs, passes.
            case TermReason.NoAccessory:
                if(IsBlankItem(data.amuletId) == false)
                {
                    var amuletRecipe = m_character.GetAmuletRecipe(data.amuletId);
                    if(amuletRecipe != null)
                    {
                        return false;
                    }
                }

                if(data.accessoryIds == null || data.accessoryIds.Count == 0)
                {
                    return true;
                }

                for (int j = 0; j < data.accessoryIds.Count; ++j)
                {
                    if (IsBlankItem(data.accessoryIds[j]) == false)
                    {
                        return false;
                    }
                }
                return true;
        }

        return false;
        
    }

    /// <summary>
    /// Uses plain string equality, so a null item ID matches only a null entry. A null m_blankItems
    /// means no ID is blank.
    /// </summary>
    bool IsBlankItem(string itemID)
    {
        if (m_blankItems != null)
        {
            foreach (string blankID in m_blankItems)
            {
                if (itemID == blankID)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
