/*
 * Decides whether a clothing item suits a character by matching space, comma or tab separated tag
 * lists against filter strings. IsSuitable first asks WardrobeItemAvailablity whether the item may
 * be shown, then picks the item's outfit filter, or its outfit tags when it has no filter, and
 * tests that string against the given clothing tags through TestAgainstFilter. When the item has
 * its own filter and the caller passes a clothing filter as well, that clothing filter must also
 * pass against the item's outfit tags. The result tells no match apart from a wildcard match and a
 * real tag match.
 */
using System;

public class ClothingTags
{
    public static char[] m_delimiterChars = { ' ', ',', '\t' };

    public enum MatchType
    {
        NoMatch = 0,
        WildCard,
        MatchingTag
    };

    /// <summary>
    /// Reads each filter token by its first character: '*' is a wildcard, '+' marks a required tag,
    /// '-' a disliked tag, and anything else is an optional tag. For example, tags {"red","long"}
    /// with filter "+red -short" gives MatchingTag, "+blue red" gives NoMatch, and "*" gives
    /// WildCard.
    /// </summary>
    private static MatchType TestAgainstFilter(string[] tags, string filter)
    {
        MatchType matchType = MatchType.NoMatch;

        string[] testTags = string.IsNullOrEmpty(filter) ? null : filter.Split(m_delimiterChars);

        // With no tags to test, only a '*' token can produce a result.
        if (tags == null)
        {
            for (int i = 0; i < testTags.Length; ++i)
            {
                if (!string.IsNullOrEmpty(testTags[i]) && testTags[i][0] == '*')
                {
                    return MatchType.WildCard;
                }
            }
            return MatchType.NoMatch;
        }

        // Set only by '*', a present '+' tag or a present plain tag, so a filter made only of '-'
        // tokens returns NoMatch even when none of them are disliked.
        bool matched = false;
        for (int i = 0; i < testTags.Length; ++i)
        {
            char firstCharacter;
            if (string.IsNullOrEmpty(testTags[i]))
            {
                // Consecutive delimiters split into empty tokens, which are skipped.
                continue;
            }
            firstCharacter = testTags[i][0];

            switch (firstCharacter)
            {
                case '*':
                    //Wildcard match
                    matched = true;
                    // A wildcard never downgrades an earlier MatchingTag, so "red *" and "* red"
                    // both return MatchingTag when "red" is present.
                    if (matchType == MatchType.NoMatch)
                    {
                        matchType = MatchType.WildCard;
                    }
                    break;
                case '+':
                    //Match one tag
                    if (tags == null)
                        return MatchType.NoMatch;
                    string requiredTag = testTags[i].Substring(1);

                    // The comparison is exact and case sensitive against the whole tag.
                    int index = Array.IndexOf(tags, requiredTag);
                    if (index == -1)
                    {
                        //This tag is not present, abort
                        return MatchType.NoMatch;
                    }
                    matched = true;
                    matchType = MatchType.MatchingTag;
                    break;
                case '-':
                    //Dislike one tag
                    if (tags == null)
                        break;
                    string dislikedTag = testTags[i].Substring(1);
                    int dislikedIndex = Array.IndexOf(tags, dislikedTag);
                    if (dislikedIndex != -1)
                    {
                        // One disliked tag rejects the item, whatever matched before it.
                        return MatchType.NoMatch;
                    }
                    break;
                default:
                    //Test this tag against the clothing tags
                    if (tags == null)
                        break;
                    int defaultIndex = Array.IndexOf(tags, testTags[i]);
                    // A missing plain tag doesn't fail the test; any single present one is enough.
                    if (defaultIndex != -1)
                    {
                        matched = true;
                        matchType = MatchType.MatchingTag;
                    }
                    break;
            }
        }

        if (matched)
        {
            return matchType;
        }
        else
        {
            return MatchType.NoMatch;
        }
    }

    public static MatchType IsSuitable(string[] clothingTags, string clothingFilter, CharacterCustomisation.Part part, string itemIDToTest, CustomDataBase itemRecipeToTest, PlayerProfile playerProfile, PlayerInventory playerInventory)
    {
        bool isAllowed = WardrobeItemAvailablity.ShowableToPlayer(itemIDToTest, part, itemRecipeToTest, false, playerProfile, playerInventory);
        if(!isAllowed)
        {
            return MatchType.NoMatch;
        }

        // True when the item has no outfit filter, in which case its outfit tags act as the filter
        // against clothingTags.
        bool useCharacterFilter = string.IsNullOrEmpty(itemRecipeToTest.m_outfitFilter);
        string testString = !useCharacterFilter ? itemRecipeToTest.m_outfitFilter : itemRecipeToTest.m_outfitTags;

        if (!string.IsNullOrEmpty(testString))
        {
            var simpleClothingTestResult = TestAgainstFilter(clothingTags, testString);
            if (simpleClothingTestResult != MatchType.NoMatch)
            {
                // Null when the item has no outfit tags; the second test then passes only if
                // clothingFilter holds a '*' token.
                string[] firstTags = !useCharacterFilter && !string.IsNullOrEmpty(itemRecipeToTest.m_outfitTags) ? itemRecipeToTest.m_outfitTags.Split(m_delimiterChars) : null;

                // The caller's clothingFilter is applied only when the item has its own filter;
                // otherwise the first result stands alone.
                if (string.IsNullOrEmpty(clothingFilter) || useCharacterFilter)
                {
                    return simpleClothingTestResult;
                }

                var extratagTestResult = TestAgainstFilter(firstTags, clothingFilter);
                if (extratagTestResult != MatchType.NoMatch)
                {
                    // The first test's result is returned, so a wildcard-only pass on the second
                    // test doesn't weaken a MatchingTag.
                    return simpleClothingTestResult;
                }
            }
        }

        return MatchType.NoMatch;
    }
}
