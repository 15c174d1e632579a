/*
 * Fills a dress card or popup for one clothing recipe: the name in its rarity colour, one
 * localized line per bonus at the dress's level, a row of booster icons with values, and a rarity
 * backdrop. PerformLocalization first destroys the text and icon clones from its previous call. It
 * then clones a stencil icon and the bonus text template once per bonus to show. While each line
 * is translated, it keeps the current bonus and target Text in fields that the I2 methods below
 * read, and it clears them afterwards. When a level has both a fan bonus multiplier and a
 * cross-wardrobe fans bonus, the cross-wardrobe one is left out of both text and icons. Outside
 * the store tutorial, a designer-recommends slot can add one more icon and line.
 */
using FullInspector;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DressStringPopulator : BaseBehavior
{
    [Inject]
    PlayerInventory m_playerInventory;

    [Inject]
    PlayerProfile m_playerProfile;

    /// <summary>
    /// Percentage shown on fan-type icons. It is fetched from DressLevelManager only when the dress
    /// has a bonus table; otherwise it keeps the previous call's value.
    /// </summary>
    private int m_wardrobeFansMultiplier;
    /// <summary>
    /// Recipe from the last PerformLocalization call, read later by I2Rarity and I2BonusDance.
    /// </summary>
    private ClothingRecipe m_dressRecipe;
    /// <summary>
    /// Bonus whose line is being translated. It is null outside the bonus-line loop and for the
    /// designer line past the end of the list.
    /// </summary>
    private CostumeBonus m_currentlyTranslatingBonus;
    /// <summary>
    /// Text being filled in the bonus-line loop, read by I2SubstituteIcon. It is null outside that
    /// loop.
    /// </summary>
    private Text m_currentlyPopulatingText;

    private string m_rarityString = "Costume Rarity String";
    /// <summary>
    /// Maps rarity to the term that I2Rarity translates. A rarity missing here makes the dictionary
    /// indexer in I2Rarity throw KeyNotFoundException.
    /// </summary>
    private Dictionary<ItemRarity, string> m_rarityTermLookup = new Dictionary<ItemRarity, string>()
    {
        { ItemRarity.Common, "RARITY_COMMON"},
        { ItemRarity.Rare, "RARITY_RARE"},
        { ItemRarity.Legendary, "RARITY_LEGENDARY"}
    };

    /// <summary>
    /// Term per bonus type for the bonus lines. Types not listed, such as GerardMoves,
    /// FanBonusMultiplier or the tile multipliers, leave their cloned line with the template's own
    /// text.
    /// </summary>
    private Dictionary<CostumeBonusType, string> m_bonusTermLookup = new Dictionary<CostumeBonusType, string>()
    {
        { CostumeBonusType.None, string.Empty },
        { CostumeBonusType.Moves, "Costume Power 1" },
        { CostumeBonusType.Score, "Costume Power 2" },
        { CostumeBonusType.DanceMove, "Costume Power 3" },
        { CostumeBonusType.Tile1, "Costume Power Tile1" },
        { CostumeBonusType.Tile2, "Costume Power Tile2" },
        { CostumeBonusType.Tile3, "Costume Power Tile3" },
        { CostumeBonusType.Tile4, "Costume Power Tile4" },
        { CostumeBonusType.Tile5, "Costume Power Tile5" },
        { CostumeBonusType.Tile6, "Costume Power Tile6" },
    };

    /// <summary>
    /// Text clones made by the last call, destroyed at the start of the next one.
    /// </summary>
    List<Text> m_bonusTextClones = new List<Text>();
    /// <summary>
    /// Icon clones made from the stencil by the last call. They are rebuilt on every call, and
    /// GetBoosterIcons hands out this same list.
    /// </summary>
    List<GameObject> m_boosterIcons = new List<GameObject>();
    [System.Serializable]
    public class DressBonusPanel
    {
        public GameObject m_rootObject;
        public Text m_amountText;
    }


    [System.Serializable]
    public class DressRarityPanel
    {
        public GameObject m_rootObject;
    }

    [System.Serializable]
    public class DressLabels
    {
        public Text dressName;
        public Text dressBonus;
        public Text dressRarity;
        /// <summary>
        /// m_designerRecommends earns the extra designer slot when the profile's bonus is positive,
        /// or when m_designerRecommendsZero is also set.
        /// </summary>
        public bool m_designerRecommends;
        public bool m_designerRecommendsZero;

        /// <summary>
        /// The first entry serves as the stencil for cloning, and all listed entries are hidden on
        /// every call.
        /// </summary>
        public List<GameObject> m_boosterIcons;
        public Dictionary<CostumeBonusType, Sprite> m_dressBonusIcons;
        public List<Sprite> m_specialBombIcons;
        public Dictionary<ItemRarity, DressRarityPanel> m_dressRarityIcons;
        /// <summary>
        /// Shown instead of a clone for a CrossWardrobeFans bonus.
        /// </summary>
        public GameObject m_crossWardrobeFansIcon;
    }
    I2Tags m_tags;

    protected override void Awake()
    {
        base.Awake();

        // Looked up once here and passed to every translation this component makes.
        m_tags = gameObject.GetComponent<I2Tags>();
    }

    public List<GameObject> GetBoosterIcons()
    {
        return m_boosterIcons;
    }

    /// <summary>
    /// Gets the player's level for this dress from DressLevelManager, by clothing id and rarity,
    /// then hands off to the overload that takes a level.
    /// </summary>
    public void PerformLocalization(CharacterData characterData, ClothingRecipe dressRecipe, DressLabels label, ClothingDataInterface clothing)
    {
        var dressLevel = BRIBERO.Singleton<DressLevelManager>.Instance.GetLevel(m_playerInventory, characterData.clothingId, dressRecipe.m_rarity);
        PerformLocalization(characterData, dressRecipe, label, dressLevel, clothing);

    }

    public void PerformLocalization(CharacterData characterData, ClothingRecipe dressRecipe, DressLabels label, DressLevelManager.DressLevel level, ClothingDataInterface clothing)
    {
        m_dressRecipe = dressRecipe;
        m_currentlyTranslatingBonus = null;
        m_currentlyPopulatingText = null;

        //Destroy the clone text bonus objects previouslyIn Memory
        //Bit manual right now, but possibly look into a object pool later, or very strictly controlling bonus sources maybe.
        for (int i = 0; i < m_bonusTextClones.Count; i++)
        {
            // Unity's Destroy takes effect at the end of the frame, so old clones can still exist
            // during this frame even though the list is cleared right away.
            GameObject.Destroy(m_bonusTextClones[i].gameObject);
        }
        m_bonusTextClones.Clear();

        // Detect the first bonus (HUD icon) as a stencil pattern
        GameObject bonusIconStencil = null;
        if (label.m_boosterIcons != null && label.m_boosterIcons.Count > 0)
        {
            bonusIconStencil = label.m_boosterIcons[0];
            // The stencil itself always stays inactive; only its clones are shown.
            bonusIconStencil.SetActive(false);
        }
        // Hide all bonus HUD icons
        if (label.m_boosterIcons != null)
        {
            for (int i = 0; i < label.m_boosterIcons.Count; ++i)
            {
                label.m_boosterIcons[i].SetActive(false);
            }
        }
        // Destroy bonus icon clones
        for (int i = 0; i < m_boosterIcons.Count; ++i)
        {
            GameObject.Destroy(m_boosterIcons[i]);
        }
        m_boosterIcons.Clear();

        // DressLevel.m_level is treated as starting at 1. Level 1 and anything at or below 0 map
        // to index 0, and level 3 maps to index 2; the result is clamped to the last table entry
        // below.
        int levelIndex = level.m_level <= 0 ? 0 : level.m_level - 1;

        if (label.dressName != null)
        {
            label.dressName.text = dressRecipe.m_name;
            label.dressName.color = RarityDataContainer.Instance.m_rarityData[dressRecipe.m_rarity].m_color;
        }

        // setup bonus icons
        int numValidBonuses = 0;
        bool skipCrossWardrobeFans = false;
        List<CostumeBonus> entireBonusList = null;
        if (dressRecipe.m_levelBonuses != null && dressRecipe.m_levelBonuses.Length > 0)
        {
            if (levelIndex >= dressRecipe.m_levelBonuses.Length)
            {
                levelIndex = dressRecipe.m_levelBonuses.Length - 1;
            }
            CostumeLevelBonuses bonuses = dressRecipe.m_levelBonuses[levelIndex];
            entireBonusList = bonuses.m_bonuses;
            // This raw count of bonuses at the level decides how many icon clones and text clones
            // are made.
            numValidBonuses = entireBonusList.Count;
            if( HasBonusType(bonuses, CostumeBonusType.FanBonusMultiplier) != null && HasBonusType(bonuses, CostumeBonusType.CrossWardrobeFans) != null ) //dont show both cross wardrobe fans and fan bonus
            {
                // Dropping one here means the cross-wardrobe entry gets no text clone and no icon
                // clone; the text loop below steps over it.
                numValidBonuses--;
                skipCrossWardrobeFans = true;
            }

            // The multiplier is in percent. The block below adds a FanBonusMultiplier's amount
            // minus 100.
            m_wardrobeFansMultiplier = BRIBERO.Singleton<DressLevelManager>.Instance.GetWardrobeFanMultiplier(m_playerInventory, dressRecipe.m_dance, clothing);
            var extraBonuses = HasBonusType(bonuses, CostumeBonusType.FanBonusMultiplier);
            if(extraBonuses != null)
            {
                // Example: a base of 120 with a FanBonusMultiplier of 150 becomes 120 + 50 = 170.
                m_wardrobeFansMultiplier += extraBonuses.m_bonusAmount - 100;
            }
        }
        
        //increment bonus amount artifically if this is the wardrobe gerard
        if (!FtueStoreState.IsInFTUE())
        {
            if (label.m_designerRecommends)
            {
                // Outside the store tutorial, a designer card reserves one more slot when the
                // profile bonus is positive or the card allows zero.
                if (m_playerProfile.DesignerRecommendsBonus > 0 || label.m_designerRecommendsZero)
                {
                    numValidBonuses++;
                }
            }
        }

        // instantiate clones of bonus HUD icons
        if (entireBonusList != null && numValidBonuses > 0 && bonusIconStencil != null)
        {
            // Clones need a bonus table, a positive count and a stencil. A dress with no bonus
            // table gets no icons, even when it earns a designer slot.
            for (int i = 0; i < numValidBonuses; i++)
            {
                GameObject newIcon = GameObject.Instantiate(bonusIconStencil) as GameObject;
                // Passing false keeps the stencil's local layout under the same parent, and the
                // scale is copied across.
                newIcon.transform.SetParent(bonusIconStencil.transform.parent, false);
                newIcon.transform.localScale = bonusIconStencil.transform.localScale;
                Vector3 newPos = newIcon.transform.localPosition;
                // x and y stay as instantiated, while z is taken from the stencil's world z.
                newPos.z = bonusIconStencil.transform.position.z;
                newIcon.transform.localPosition = newPos;

                newIcon.SetActive(true);
                m_boosterIcons.Add(newIcon);
            }
        }
        

        // Setup popup panel bonus texts
        if (label.dressBonus != null)
        {
            // The template stays hidden; only its clones carry the visible lines.
            label.dressBonus.gameObject.SetActive(false);

            if (dressRecipe.m_levelBonuses != null && dressRecipe.m_levelBonuses.Length > 0)
            {
                if (entireBonusList != null && numValidBonuses > 0)
                {
                    // All clones are created first, so the next loop can index m_bonusTextClones
                    // by line.
                    for (int i = 0; i < numValidBonuses; i++)
                    {
                        Text newClone = GameObject.Instantiate(label.dressBonus) as Text;
                        m_bonusTextClones.Add(newClone);

                        newClone.transform.SetParent(label.dressBonus.transform.parent, false);
                        newClone.gameObject.SetActive(true);
                    }

                    int bonusIndex = 0;
                    // i counts lines while bonusIndex walks the bonus list, and the two diverge
                    // after each skipped CrossWardrobeFans entry. Example: [Moves,
                    // CrossWardrobeFans, FanBonusMultiplier] with the skip gives two lines, one
                    // for Moves and one for FanBonusMultiplier.
                    for (int i = 0; i < numValidBonuses; i++, bonusIndex++)
                    {
                        Text text = m_bonusTextClones[i];
                        while (skipCrossWardrobeFans && bonusIndex < entireBonusList.Count && entireBonusList[bonusIndex].m_bonus == CostumeBonusType.CrossWardrobeFans)
                        {
                            bonusIndex++;
                        }
                        // Past the end of the list, which is where the designer slot lands, the
                        // bonus is null and the type falls back to GerardMoves.
                        m_currentlyTranslatingBonus = bonusIndex < entireBonusList.Count ? entireBonusList[bonusIndex] : null;
                        m_currentlyPopulatingText = text;
                        CostumeBonusType bonusType = CostumeBonusType.GerardMoves;
                        if(bonusIndex < entireBonusList.Count)
                        {
                            bonusType = entireBonusList[bonusIndex].m_bonus;
                        }
                        if (m_bonusTermLookup.ContainsKey(bonusType))
                        {
                            // The bonus and text fields set just above are what the I2 methods
                            // read.
                            text.text = DynamicLocalize.Translate(m_bonusTermLookup[bonusType], m_tags);
                        }
                    }
                    m_currentlyTranslatingBonus = null;
                    m_currentlyPopulatingText = null;
                }
            }
            else
            {
                // A dress without a bonus table gets an empty template text instead of clones.
                label.dressBonus.text = string.Empty;
            }
        }

        // Setup Stats/Dress Card bonus icons
        if (label.m_dressBonusIcons != null)
        {
            // Runs after the clones exist, because PopulateBonusIcons assigns bonuses to
            // m_boosterIcons.
            PopulateBonusIcons(label, dressRecipe, level, characterData);
        }

        // Setup Rarity Text icons
        if (label.dressRarity != null)
        {
            label.dressRarity.text = DynamicLocalize.Translate(m_rarityString, m_tags);
        }

        // Setup Rarity icon that sits behind the dress card image
        if (label.m_dressRarityIcons != null)
        {
            PopulateRarityIcons(label, dressRecipe);
        }

        m_currentlyTranslatingBonus = null;
        m_currentlyPopulatingText = null;
    }

    /// <summary>
    /// Returns the first bonus of the given type in list order. It returns null when there is none
    /// or when the list is null or empty.
    /// </summary>
    private CostumeBonus HasBonusType(CostumeLevelBonuses bonuses, CostumeBonusType type)
    {
        if (bonuses == null || bonuses.m_bonuses == null || bonuses.m_bonuses.Count == 0) return null;

        for(int i = 0; i < bonuses.m_bonuses.Count; i++)
        {
            if(bonuses.m_bonuses[i].m_bonus == type)
            {
                return bonuses.m_bonuses[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Hides every clone and the cross-wardrobe icon, then walks the level's bonuses in order and
    /// gives each bonus that has a sprite in m_dressBonusIcons the next clone. Bonuses without a
    /// sprite take no clone. The level index uses the same mapping and clamping as
    /// PerformLocalization. Once the clones run out, later bonuses get no icon, and the designer
    /// slot, if earned, takes the next free clone.
    /// </summary>
    void PopulateBonusIcons(DressLabels label, ClothingRecipe dressRecipe, DressLevelManager.DressLevel level, CharacterData characterData)
    {
        int iconCount = 0;
        if (m_boosterIcons != null)
        {
            // Hide all icons
            for (int i = 0; i < m_boosterIcons.Count; ++i)
            {
                m_boosterIcons[i].SetActive(false);
            }
            if (label.m_crossWardrobeFansIcon != null)
            {
                label.m_crossWardrobeFansIcon.SetActive(false);
            }

            // Populate
            int levelIndex = level.m_level <= 0 ? 0 : level.m_level - 1;
            if (dressRecipe.m_levelBonuses != null &&
                dressRecipe.m_levelBonuses.Length > 0)
            {
                if (levelIndex >= dressRecipe.m_levelBonuses.Length)
                {
                    levelIndex = dressRecipe.m_levelBonuses.Length - 1;
                }
                CostumeLevelBonuses bonuses = dressRecipe.m_levelBonuses[levelIndex];
                List<CostumeBonus> bonusList = bonuses.m_bonuses;
                if (bonusList != null && bonusList.Count > 0)
                {
                    for (int i = 0; i < bonusList.Count; ++i)
                    {
                        CostumeBonus costumeBonus = bonusList[i];
                        if (label.m_dressBonusIcons.ContainsKey(costumeBonus.m_bonus))
                        {
                            if(costumeBonus.m_bonus == CostumeBonusType.CrossWardrobeFans && HasBonusType(bonuses, CostumeBonusType.FanBonusMultiplier) != null)
                            { //don't populate n show cross wardrobe bonus if fan bonus is there even if it is 0%
                                continue;
                            }
                            if (iconCount < m_boosterIcons.Count)
                            {
                                GameObject costumeBonusIcon = m_boosterIcons[iconCount];
                                // The clone at iconCount is hidden and the shared cross-wardrobe
                                // icon is used, but iconCount still advances, so that clone stays
                                // unused.
                                if (costumeBonus.m_bonus == CostumeBonusType.CrossWardrobeFans && label.m_crossWardrobeFansIcon != null)
                                {
                                    //if this is a CrossWardrobeFans boost do not give the normal boost when using costume, instead display the message of getting the grader's extra fans
                                    m_boosterIcons[iconCount].SetActive(false);
                                    costumeBonusIcon = label.m_crossWardrobeFansIcon.gameObject;
                                }

                                costumeBonusIcon.SetActive(true);
                                BoosterIcon icon = costumeBonusIcon.GetComponent<BoosterIcon>();
                                icon.m_bonusType = costumeBonus.m_bonus;
                                // SpecialBombs take their sprite from the special bomb list rather
                                // than from m_dressBonusIcons.
                                if (costumeBonus.m_bonus != CostumeBonusType.SpecialBombs)
                                {
                                    PopulateBoosterIcon(icon, label, costumeBonus);
                                }
                                else
                                {
                                    // Special handling for special bomb bonus
                                    icon.PopulateBombIcon(costumeBonus, label.m_specialBombIcons);
                                }
                                ++iconCount;
                            }
                        }
                    }
                }

                if (!FtueStoreState.IsInFTUE())
                {
                    //populate designer recommender icon if available
                    if (label.m_designerRecommends)
                    {
                        if (m_playerProfile.DesignerRecommendsBonus > 0 || label.m_designerRecommendsZero)
                        {
                            if (iconCount < m_boosterIcons.Count)
                            {
                                BoosterIcon icon = m_boosterIcons[iconCount].GetComponent<BoosterIcon>();

                                m_boosterIcons[iconCount].SetActive(true);


                                PopulateCostumeDesignerIcon(icon, label, m_playerProfile.DesignerRecommendsBonus);
                                ++iconCount;

                            }
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Sets the sprite for the bonus type and picks the display: fan types show the shared wardrobe
    /// fans percentage, tile multipliers show as a multiply, and everything else shows as an
    /// integer. The caller has already checked that the type has a sprite in m_dressBonusIcons.
    /// </summary>
    void PopulateBoosterIcon(BoosterIcon boosterIcon, DressLabels label, CostumeBonus costumeBonus)
    {
        boosterIcon.SetSprite(label.m_dressBonusIcons[costumeBonus.m_bonus]);
        int amount = costumeBonus.m_bonusAmount;

        switch (costumeBonus.m_bonus)
        {
            case (CostumeBonusType.FanBonusMultiplier):
            case (CostumeBonusType.CrossWardrobeFans):
            case (CostumeBonusType.CrossWardrobeFansTotal):
            {
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.AddPercentage;
                // These types show the shared multiplier, not their own amount. With
                // m_wardrobeFansMultiplier at 170, a CrossWardrobeFans bonus of 10 shows 170.
                amount = m_wardrobeFansMultiplier;
                break;
            }
            case (CostumeBonusType.Tile1Multiplier):
            case (CostumeBonusType.Tile2Multiplier):
            case (CostumeBonusType.Tile3Multiplier):
            case (CostumeBonusType.Tile4Multiplier):
            case (CostumeBonusType.Tile5Multiplier):
            case (CostumeBonusType.Tile6Multiplier):
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.Multiply;
                break;
            default:
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.Integer;
                break;
        }

        boosterIcon.BaseValue = amount;
        boosterIcon.SetValueText(amount);
    }

    /// <summary>
    /// The designer slot uses the GerardMoves sprite only when one is supplied, and shows the
    /// profile's bonus as an integer.
    /// </summary>
    void PopulateCostumeDesignerIcon(BoosterIcon boosterIcon, DressLabels label, int bonusAmount)
    {
        boosterIcon.m_bonusType = CostumeBonusType.GerardMoves;
        if (label.m_dressBonusIcons.ContainsKey(CostumeBonusType.GerardMoves))
        {
            boosterIcon.SetSprite(label.m_dressBonusIcons[CostumeBonusType.GerardMoves]);
        }
        boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.Integer;

        boosterIcon.BaseValue = bonusAmount;
        boosterIcon.SetValueText(bonusAmount);
    }

    /// <summary>
    /// Only the panel whose key equals the recipe's rarity is left active. If no key matches, every
    /// panel is hidden.
    /// </summary>
    void PopulateRarityIcons(DressLabels label, ClothingRecipe dressRecipe)
    {
        foreach (KeyValuePair<ItemRarity, DressRarityPanel> rarityIcon in label.m_dressRarityIcons)
        {
            rarityIcon.Value.m_rootObject.SetActive(rarityIcon.Key == dressRecipe.m_rarity);
        }
    }

    // used in the localisation layout
    public void I2Rarity(string variable, StringBuilder builder)
    {
        // Uses m_dressRecipe from the last PerformLocalization call, so it needs that call to have
        // run first.
        string rarityString = m_rarityTermLookup[m_dressRecipe.m_rarity];
        string finalString = DynamicLocalize.Translate(rarityString, m_tags);
        builder.Append(finalString);
    }

    // used in the localisation layout
    public void I2BonusMoves(string variable, StringBuilder builder)
    {
        // Needs m_currentlyTranslatingBonus to be set, which is true only inside the bonus-line
        // loop and never for the designer line.
        int amount = m_currentlyTranslatingBonus.m_bonusAmount;
        builder.Append(amount.ToString());
    }

    public void I2BonusScore(string variable, StringBuilder builder)
    {
        // Same as I2BonusMoves.
        int amount = m_currentlyTranslatingBonus.m_bonusAmount;
        builder.Append(amount.ToString());
    }

    public void I2BonusAmount(string variable, StringBuilder builder)
    {
        // Same as I2BonusMoves.
        int amount = m_currentlyTranslatingBonus.m_bonusAmount;
        builder.Append(amount.ToString());
    }

    public void I2BonusDance(string variable, StringBuilder builder)
    {
        // Dance name comes from the recipe, not from the current bonus.
        string danceToUse = DanceScript.DanceToDanceName(m_dressRecipe.m_dance);

        builder.Append(danceToUse);
    }

    public void I2BonusMove(string variable, StringBuilder builder)
    {
        // Needs m_currentlyTranslatingBonus, as in I2BonusMoves.
        string danceToUse = DanceScript.DanceMoveToDanceMoveName(m_currentlyTranslatingBonus.m_bonusMove);

        builder.Append(danceToUse);
    }

    public void I2SubstituteIcon(string variable, StringBuilder builder)
    {
        // Does nothing unless the text being filled is a TextWithIcon, which then handles the
        // variable through its I2Image.
        if (m_currentlyPopulatingText != null)
        {
            UI.Sources.TextWithIcon textWithIcon = m_currentlyPopulatingText as UI.Sources.TextWithIcon;
            if (textWithIcon != null)
            {
                textWithIcon.I2Image(variable, builder);
            }
        }
    }

    /// <summary>
    /// Numbered from 0, with Nothing at -1. The paired values cover each unordered combination of
    /// Line, Corner and Colour.
    /// </summary>
    public enum BombBoostIconType
    {
        Nothing = -1,
        Line = 0,
        Corner=1,
        Colour=2,
        LineLine=3,
        CornerLine=4,
        CornerCorner=5,
        LineColour=6,
        CornerColour=7,
        ColourColour=8
    }
}
