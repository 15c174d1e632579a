/*
 * Animates the result card for one dress gained from a draw. SetDressValues fills in the name,
 * rarity colour and effects, dance logo and quantity gained, and works out the dress level before
 * and after the gain. It records the old bonuses as a baseline, hides the card's parts and starts
 * one of two coroutines: a staged reveal for a first copy, or an all-at-once upgrade view. Both
 * coroutines call UpdateBarFilling every frame until the level bar reaches the new level, starting
 * BarLevelUp for each level crossed. They then rerun PopulateBonuses for the new level, so booster
 * icons compare final values against the baseline and show and animate what was added. The fill,
 * level and baseline fields are shared across these methods and are only valid after
 * SetDressValues has set them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using FullInspector;
using BRIBERO;

public class GachaDressPanel : BaseBehavior
{
    public Text m_dressNameText;
    public Text m_dressAmountText;
    public GameObject m_dressAmountTextBG;
    public Text m_levelText;
    public Text m_substatText;
    public Image m_substatMeter;
    public Image m_danceLogo;
    public DanceCardImages m_danceImages;
    float m_DressAmountFill;
    public GameObject m_newDress;
    public GameObject m_upgradeDress;
    public GameObject[] m_dressBoosterObjects;
    public GameObject[] m_fillBarObjects;
    /// <summary>
    /// Seconds for the first level bar to go from empty to full. A bar that starts partly filled
    /// needs proportionally less time, because UpdateBarFilling advances at a fixed rate per level.
    /// </summary>
    public float m_timeToFillBar = 1f;
    /// <summary>
    /// Applied to the fill time after each level crossed. With 1 and 0.75, successive bars take 1,
    /// 0.75 and 0.5625 seconds.
    /// </summary>
    public float m_levelTimeMultiplier = 0.75f;
    /// <summary>
    /// Delays used by UpdateCoroutineNewDress: after the logo appears, while the old bar values
    /// show, and before the boosters appear.
    /// </summary>
    public float m_timeWithNewOrUpgrade = 0.5f;
    public float m_timeWithOldValues = 0.5f;
    public float m_timeBeforeBonusesNew = 0.5f;

    /// <summary>
    /// Matching delays for UpdateCoroutineUpgrade, which shows every label at once and so has no
    /// first delay.
    /// </summary>
    public float m_timeWithOldValuesUpgrade = 0.5f;
    public float m_timeBeforeBonusesUpgrade = 0.5f;

    ClothingRecipe m_recipe;
    /// <summary>
    /// Current bar value in substats, not as a fraction; ShowBarFillAmount divides it by the
    /// working level's substatsInLevel.
    /// </summary>
    float m_amountBarFill;
    /// <summary>
    /// Quantity the bar animation has reached. It starts at the old amount and steps to the end of
    /// each level as each bar completes.
    /// </summary>
    int m_workingAmount;
    /// <summary>
    /// Value at which the current bar stops: a full level while levels remain to cross, then the
    /// new level's substat.
    /// </summary>
    float m_targetAmountBarFill;
    float m_timeForThisBar;
    int m_oldAmount;
    int m_newAmount;
    /// <summary>
    /// Cross-wardrobe fan percentage before this gain, where 100 is neutral; the total icon shows
    /// it plus this dress's increase.
    /// </summary>
    int m_startingFanBoost;
    /// <summary>
    /// Cross-wardrobe value, with 100 added, recorded by the baseline pass so the final pass can
    /// compute only the increase this dress brings.
    /// </summary>
    int m_xWardrobeFansBaseValue;
    /// <summary>
    /// Bonus amounts per type from the previous PopulateBonuses pass; SetupBoosterIcon shows these
    /// as old values and the difference as an added amount.
    /// </summary>
    Dictionary<CostumeBonusType, int> m_previousBoosterCounts = new Dictionary<CostumeBonusType, int>();
    /// <summary>
    /// Same baseline for special bombs, keyed per bomb icon type so that different bomb icons do
    /// not share one count.
    /// </summary>
    Dictionary<BoosterIcon.BombBoostIconType, int> m_previousBombBoosterCounts = new Dictionary<BoosterIcon.BombBoostIconType, int>();
    /// <summary>
    /// Number of level-ups so far in this animation, capped at 4; it selects which numbered sound
    /// BarLevelUp posts.
    /// </summary>
    int m_barFillCounter = 0;
    public List<BoosterIcon> m_boosterIcons;
    public BoosterIcon m_crossWardrobeBoosterIcon;
    public Dictionary<CostumeBonusType, Sprite> m_dressBonusIcons;
    public List<Sprite> m_specialBombIcons;
    public XDictionary<ItemRarity, GameObject[]> m_rarityEffectObjects;

    DressLevelManager.DressLevel m_oldDressLevel;
    DressLevelManager.DressLevel m_newDressLevel;
    /// <summary>
    /// Level the bar is currently animating; it starts as the old level and moves through each
    /// level crossed.
    /// </summary>
    DressLevelManager.DressLevel m_workingDressLevel;
    ItemRarity m_rarity;

    /// <summary>
    /// Prepares the card for a gain from oldAmount to newAmount of one dress and starts its
    /// animation; startingFanBoost is the cross-wardrobe percentage before the gain. Calling it
    /// again resets the bar, level and booster state.
    /// </summary>
    public void SetDressValues(ClothingRecipe dressRecipe, int oldAmount, int newAmount, int startingFanBoost)
    {
        string nameToTranslate = dressRecipe.m_name;
        string transString = DynamicLocalize.Translate(nameToTranslate);

        // Falls back to the untranslated name when translation gives an empty result.
        m_dressNameText.text = string.IsNullOrEmpty(transString) ? nameToTranslate : transString;

        m_dressNameText.color = RarityDataContainer.Instance.m_rarityData[dressRecipe.m_rarity].m_color;

        // Every rarity's effects are switched off first, so only the current rarity's set stays
        // active when the panel is reused.
        foreach (GameObject[] gameObjects in m_rarityEffectObjects.Values)
        {
            foreach (GameObject gameObject in gameObjects)
            {
                gameObject.SetActive(false);
            }
        }

        GameObject[] rarityEffectObjects = null;
        if (m_rarityEffectObjects.TryGetValue(dressRecipe.m_rarity, out rarityEffectObjects))
        {
            foreach (GameObject effectObjects in rarityEffectObjects)
            {
                effectObjects.SetActive(true);
            }
        }

        Sprite sprite;
        // When no logo exists for the dance, TryGetValue leaves sprite null, so an earlier
        // override is cleared.
        m_danceImages.m_logoImages.TryGetValue(dressRecipe.m_dance, out sprite);
        m_danceLogo.overrideSprite = sprite;
        
        // Shows the number gained, e.g. old 3 and new 5 show x2.
        m_dressAmountText.text = "<size=16>x</size>" + (newAmount - oldAmount).ToString();

        // Levels depend on both quantity and rarity, so the same count can sit at different levels
        // for different rarities.
        m_newDressLevel = DressLevelManager.Instance.GetLevelForQuantity(newAmount, dressRecipe.m_rarity);
        m_oldDressLevel = DressLevelManager.Instance.GetLevelForQuantity(oldAmount, dressRecipe.m_rarity);

        m_startingFanBoost = startingFanBoost;
        // Reset so the baseline pass stores this dress's value instead of subtracting one left
        // from a previous card.
        m_xWardrobeFansBaseValue = 0;

        m_rarity = dressRecipe.m_rarity;

        m_barFillCounter = 0;

        // Baselines are cleared so the coming PopulateNumbers call records this dress's old
        // bonuses, not the previous card's.
        m_previousBoosterCounts.Clear();
        m_previousBombBoosterCounts.Clear();
        for (int i = 0; i < m_boosterIcons.Count; i++)
        {
            ResetBoosterIcon(m_boosterIcons[i]);
        }
        ResetBoosterIcon(m_crossWardrobeBoosterIcon);
        m_oldAmount = oldAmount;
        m_newAmount = newAmount;
        m_recipe = dressRecipe;

        m_workingAmount = oldAmount;

        m_workingDressLevel = m_oldDressLevel;

        m_amountBarFill = m_oldDressLevel.m_substat;

        // With no level crossed the bar only grows to the new substat; otherwise it first fills
        // the whole old level. Example: old level 2 at 3/5 and new level 2 at 4/5 give a target of
        // 4, while new level 3 gives 5.
        m_targetAmountBarFill = m_oldDressLevel.m_level == m_newDressLevel.m_level ? m_newDressLevel.m_substat : m_oldDressLevel.m_substatsInLevel;
        // Must come after the baselines are cleared and m_workingDressLevel is set, because it
        // shows the working level and records the old bonus amounts as baselines.
        PopulateNumbers(dressRecipe, m_oldDressLevel);

        m_timeForThisBar = m_timeToFillBar;

        // Bars, boosters, headers and labels start hidden; the chosen coroutine decides when each
        // one appears.
        foreach (GameObject go in m_fillBarObjects)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in m_dressBoosterObjects)
        {
            go.SetActive(false);
        }

        if (m_newDress != null)
        {
            m_newDress.SetActive(false);
        }
        if (m_upgradeDress != null)
        {
            m_upgradeDress.SetActive(false);
        }

        m_dressNameText.gameObject.SetActive(false);
        m_danceLogo.gameObject.SetActive(false);
        m_dressAmountText.gameObject.SetActive(false);
        m_dressAmountTextBG.gameObject.SetActive(false);

        // A dress with no previous copies gets the staged new-dress reveal; any other gets the
        // upgrade animation.
        if (m_oldAmount == 0)
        {
            StartCoroutine(UpdateCoroutineNewDress());
        }
        else
        {
            StartCoroutine(UpdateCoroutineUpgrade());
        }
    }

    void ResetBoosterIcon(BoosterIcon boosterIcon)
    {

        boosterIcon.Reset();
    }

    /// <summary>
    /// Shows the level and substat meter, then runs the baseline bonus pass (no added text, not
    /// final). The level number comes from m_workingDressLevel and the substats from level;
    /// SetDressValues passes the old level for both.
    /// </summary>
    void PopulateNumbers(ClothingRecipe dressRecipe, DressLevelManager.DressLevel level)
    {
        string levelstring = DynamicLocalize.Translate("LEVEL");
        m_levelText.text = "<size=16>" + levelstring + "</size>\n" + m_workingDressLevel.m_level.ToString();
        m_substatText.text = level.m_substat.ToString() + "/" + level.m_substatsInLevel.ToString();
        m_substatMeter.transform.localScale = new Vector3(level.m_substatFraction, 1f, 1f);

        PopulateBonuses(dressRecipe, level, false, false);
    }

    /// <summary>
    /// Sets an icon's value format and number. Without updateAddedText it shows amount and stores
    /// it as the baseline. With it, the icon shows the stored baseline plus the increase as added
    /// text, or a new label when the type or bomb icon has no baseline. Example: baseline 2 and
    /// amount 3 show 2 with 1 added. Each call ends with amount as the new baseline.
    /// </summary>
    void SetupBoosterIcon(BoosterIcon boosterIcon, CostumeBonusType bonusType, int amount, bool updateAddedText)
    {
        switch (bonusType)
        {
            case CostumeBonusType.FanBonusMultiplier:
            case CostumeBonusType.CrossWardrobeFans:
            case CostumeBonusType.CrossWardrobeFansTotal:
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.AddPercentage;
                break;
            case CostumeBonusType.Tile1Multiplier:
            case CostumeBonusType.Tile2Multiplier:
            case CostumeBonusType.Tile3Multiplier:
            case CostumeBonusType.Tile4Multiplier:
            case CostumeBonusType.Tile5Multiplier:
            case CostumeBonusType.Tile6Multiplier:
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.Multiply;
                break;
            // Special bombs keep the value type the icon already has.
            case CostumeBonusType.SpecialBombs:
                break;
            default:
                boosterIcon.ValueType = BoosterIcon.ValueTypeEnum.Integer;
                break;
        }

        if (!updateAddedText)
        {
            boosterIcon.EnableNewLabel(false);
            boosterIcon.BaseValue = amount;
            boosterIcon.SetValueText(amount);
            m_previousBoosterCounts[bonusType] = amount;
            if (bonusType == CostumeBonusType.SpecialBombs)
            {
                m_previousBombBoosterCounts[boosterIcon.BombBoostIcon] = amount;
            }
        }
        else
        {
            int delta = 0;

            if (m_previousBoosterCounts.ContainsKey(bonusType))
            {
                if (bonusType == CostumeBonusType.SpecialBombs)
                {
                    if (m_previousBombBoosterCounts.ContainsKey(boosterIcon.BombBoostIcon))
                    {
                        boosterIcon.EnableNewLabel(false);
                        boosterIcon.BaseValue = m_previousBombBoosterCounts[boosterIcon.BombBoostIcon];
                        boosterIcon.SetValueText(m_previousBombBoosterCounts[boosterIcon.BombBoostIcon]);
                        // Bombs are compared with the count for this bomb icon type, not the count
                        // shared by all special bombs.
                        delta = amount - m_previousBombBoosterCounts[boosterIcon.BombBoostIcon];
                    }
                    else
                    {
                        // A bomb icon type not seen before is marked new even when the special
                        // bomb bonus type already had a baseline.
                        boosterIcon.EnableNewLabel(true);
                        boosterIcon.BaseValue = amount;
                        boosterIcon.SetValueText(amount);
                    }
                }
                else
                {
                    boosterIcon.EnableNewLabel(false);
                    boosterIcon.BaseValue = m_previousBoosterCounts[bonusType];
                    boosterIcon.SetValueText(m_previousBoosterCounts[bonusType]);
                    delta = amount - m_previousBoosterCounts[bonusType];
                }
            }
            else
            {
                boosterIcon.BaseValue = amount;
                boosterIcon.SetValueText(amount);
                boosterIcon.EnableNewLabel(true);
            }

            // A zero or negative change shows no added text.
            if (delta > 0)
            {
                boosterIcon.EnableAddedText(true, delta);
            }

            m_previousBoosterCounts[bonusType] = amount;

            if (bonusType == CostumeBonusType.SpecialBombs)
            {
                m_previousBombBoosterCounts[boosterIcon.BombBoostIcon] = amount;
            }
        }
    }

    /// <summary>
    /// Rebuilds the booster icons for a level, then the cross-wardrobe total icon. Icons are filled
    /// in bonus-list order, skipping types without a sprite in m_dressBonusIcons, until the icon
    /// slots run out. finalNumbers false is the baseline pass from PopulateNumbers; true is the
    /// closing pass after the bar animation.
    /// </summary>
    void PopulateBonuses(ClothingRecipe dressRecipe, DressLevelManager.DressLevel level, bool updateAddedText, bool finalNumbers)
    {
        int currentBoosterCount = 0;

        int totalFanBoost = 0;
        if (m_boosterIcons != null)
        {
            // Hidden first so slots not used for this level stay off.
            for (int i = 0; i < m_boosterIcons.Count; i++)
            {
                m_boosterIcons[i].gameObject.SetActive(false);
            }
            // Level n reads bonus entry n-1; levels 0 and 1 both read entry 0, and levels past the
            // end read the last entry. Example: with 4 entries, level 6 reads entry 3.
            int popualteLevel = level.m_level <= 0 ? 0 : level.m_level - 1;
            if (dressRecipe.m_levelBonuses != null && dressRecipe.m_levelBonuses.Length > 0)
            {
                if (popualteLevel >= dressRecipe.m_levelBonuses.Length)
                {
                    popualteLevel = dressRecipe.m_levelBonuses.Length - 1;
                }
                CostumeLevelBonuses bonuses = dressRecipe.m_levelBonuses[popualteLevel];
                List<CostumeBonus> bonusList = bonuses.m_bonuses;
                if (bonusList != null && bonusList.Count > 0)
                {
                    for (int j = 0; j < bonusList.Count; j++)
                    {
                        CostumeBonus costumeBonus = bonusList[j];

                        if (m_dressBonusIcons.ContainsKey(costumeBonus.m_bonus))
                        {
                            if (costumeBonus.m_bonus == CostumeBonusType.CrossWardrobeFans)
                            {
                                if (currentBoosterCount < m_boosterIcons.Count)
                                {
                                    // Bonus plus 100, minus the stored baseline, gives this
                                    // dress's increase. Example: baseline 110 and bonus 25 give
                                    // 125 - 110 = 15. Only the final pass uses the result.
                                    totalFanBoost = (costumeBonus.m_bonusAmount + 100) - m_xWardrobeFansBaseValue;
                                    if (!finalNumbers)
                                    {
                                        // At zero quantity the dress grants no cross-wardrobe
                                        // bonus yet, so the baseline is the neutral 100.
                                        m_xWardrobeFansBaseValue = (level.m_totalQuantity == 0 ? 0 : costumeBonus.m_bonusAmount) + 100;
                                    }
                                }
                            }

                            // When the level also has a fan multiplier, PopulateBoosterIcon folds
                            // the cross-wardrobe amount into the multiplier icon, so the
                            // cross-wardrobe bonus gets no icon of its own.
                            if (costumeBonus.m_bonus != CostumeBonusType.CrossWardrobeFans || HasBonusType(bonuses, CostumeBonusType.FanBonusMultiplier) == null)
                            {

                                if (currentBoosterCount < m_boosterIcons.Count)
                                {
                                    BoosterIcon boosterIcon = m_boosterIcons[currentBoosterCount];

                                    boosterIcon.gameObject.SetActive(true);
                                    boosterIcon.m_bonusType = costumeBonus.m_bonus;

                                    if (costumeBonus.m_bonus != CostumeBonusType.SpecialBombs)
                                    {
                                        PopulateBoosterIcon(boosterIcon, costumeBonus, updateAddedText, bonuses, level.m_totalQuantity == 0);

                                        if (costumeBonus.m_bonus == CostumeBonusType.CrossWardrobeFans)
                                        {
                                            // The baseline becomes the icon's base value, which
                                            // already includes the 100 that PopulateBoosterIcon
                                            // adds.
                                            m_xWardrobeFansBaseValue = boosterIcon.BaseValue;
                                        }
                                    }
                                    else
                                    {
                                        PopulateBombIcon(boosterIcon, costumeBonus, updateAddedText);
                                    }

                                    currentBoosterCount++;
                                }

                            }
                        }
                    }
                }
            }
        }

        bool showCrossWardrobe = true;

        bool showCrossWardrobeAdd = finalNumbers;

        CostumeBonus wardrobeApplier = new CostumeBonus();
        wardrobeApplier.m_bonus = CostumeBonusType.CrossWardrobeFansTotal;
        m_crossWardrobeBoosterIcon.BaseValue = m_startingFanBoost;
        m_crossWardrobeBoosterIcon.ValueType = BoosterIcon.ValueTypeEnum.AddPercentage;

        // The final pass adds this dress's increase to the starting boost, and PopulateBoosterIcon
        // adds the 100 back. Example: starting 120 and increase 5 give 25, shown as 125 with 5
        // added against the baseline of 120.
        if (finalNumbers)
        {
            wardrobeApplier.m_bonusAmount = m_startingFanBoost + totalFanBoost - 100;
            // A starting boost of exactly 100 is neutral, so no added amount is shown.
            if (m_startingFanBoost == 100)
            {
                showCrossWardrobeAdd = false;
            }
        }
        else
        {
            // The baseline pass shows only the starting boost and hides the icon when that boost
            // is exactly 100; in the final pass the icon always stays visible.
            wardrobeApplier.m_bonusAmount = m_startingFanBoost - 100;
            if (wardrobeApplier.m_bonusAmount == 0)
            {
                showCrossWardrobe = false;
            }
        }

        PopulateBoosterIcon(m_crossWardrobeBoosterIcon, wardrobeApplier, showCrossWardrobeAdd, null, false);
        m_crossWardrobeBoosterIcon.gameObject.SetActive(showCrossWardrobe);
    }

    /// <summary>
    /// Returns the first bonus of the type in the level's list, or null when the list is null,
    /// empty or has no such bonus.
    /// </summary>
    CostumeBonus HasBonusType(CostumeLevelBonuses bonuses, CostumeBonusType type)
    {
        if (bonuses == null || bonuses.m_bonuses == null || bonuses.m_bonuses.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < bonuses.m_bonuses.Count; i++)
        {
            if (bonuses.m_bonuses[i].m_bonus == type)
            {
                return bonuses.m_bonuses[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the sprite and merges the cross-wardrobe fan and fan multiplier amounts into one value,
    /// then passes it to SetupBoosterIcon. The sprite lookup needs an entry for the bonus type in
    /// m_dressBonusIcons.
    /// </summary>
    void PopulateBoosterIcon(BoosterIcon boosterIcon, CostumeBonus costumeBonus, bool updateAddedText, CostumeLevelBonuses levelBonuses, bool zeroQuantity)
    {
        boosterIcon.SetSprite(m_dressBonusIcons[costumeBonus.m_bonus]);
        int bonusAmount = costumeBonus.m_bonusAmount;

        switch(costumeBonus.m_bonus)
        {
            case CostumeBonusType.CrossWardrobeFans:
            case CostumeBonusType.CrossWardrobeFansTotal:
                // A dress with zero quantity contributes no cross-wardrobe bonus, only the neutral
                // 100.
                if (zeroQuantity)
                {
                    bonusAmount = 0;
                }
                bonusAmount += 100;

                // Example: cross-wardrobe 20 with a multiplier of 150 gives 20 + 100 + 50 = 170.
                CostumeBonus multiplierBonus = HasBonusType(levelBonuses, CostumeBonusType.FanBonusMultiplier);
                if (multiplierBonus != null)
                {
                    bonusAmount += multiplierBonus.m_bonusAmount - 100;
                }
                break;
            case CostumeBonusType.FanBonusMultiplier:
                // A multiplier of 150 plus cross-wardrobe 20 also gives 170, so the merged value
                // matches whichever icon shows it.
                CostumeBonus crossboostBonus = HasBonusType(levelBonuses, CostumeBonusType.CrossWardrobeFans);
                if (crossboostBonus != null)
                {
                    bonusAmount += crossboostBonus.m_bonusAmount;
                }
                break;
            default:
                break;
        }
        SetupBoosterIcon(boosterIcon, costumeBonus.m_bonus, bonusAmount, updateAddedText);
    }

    /// <summary>
    /// Counts bomb slots whose booster is not Nothing; three slots with one empty give 2. The count
    /// is applied only when the icon has a text field.
    /// </summary>
    void PopulateBombIcon(BoosterIcon boosterIcon, CostumeBonus costumeBonus, bool updateAddedText)
    {
        boosterIcon.PopulateBombIcon(costumeBonus, m_specialBombIcons);

        int bonusAmount = 0;
        for(int i = 0; i < costumeBonus.m_dressBoosterBombs.Count; i++)
        {
            if (costumeBonus.m_dressBoosterBombs[i].m_booster != Booster.BoosterType.Nothing)
            {
                bonusAmount++;
            }
        }

        if (boosterIcon.HasText())
        {
            SetupBoosterIcon(boosterIcon, costumeBonus.m_bonus, bonusAmount, updateAddedText);
        }
    }

    /// <summary>
    /// Staged reveal for a first copy. The header and logo appear first; after
    /// m_timeWithNewOrUpgrade come the labels and bar. The fill starts after m_timeWithOldValues,
    /// and the boosters appear after m_timeBeforeBonusesNew.
    /// </summary>
    IEnumerator UpdateCoroutineNewDress()
    {
        if (m_newDress != null)
        {
            m_newDress.SetActive(true);
        }
        if (m_upgradeDress != null)
        {
            m_upgradeDress.SetActive(false);
        }

        // Wait some time and then activate labels
        m_danceLogo.gameObject.SetActive(true);

        yield return new WaitForSeconds(m_timeWithNewOrUpgrade);

        m_dressNameText.gameObject.SetActive(true);
        m_dressAmountText.gameObject.SetActive(true);
        m_dressAmountTextBG.gameObject.SetActive(true);

        foreach (GameObject go in m_fillBarObjects)
        {
            go.SetActive(true);
        }

        ShowBarFillAmount();

        // Wait some time and then spin bars up to match dress amount
        yield return new WaitForSeconds(m_timeWithOldValues);
        // UpdateBarFilling advances one frame's worth and returns true once the bar rests on the
        // new level.
        while (!UpdateBarFilling())
        {
            yield return null;
        }

        yield return new WaitForSeconds(m_timeBeforeBonusesNew);

        foreach (GameObject go in m_dressBoosterObjects)
        {
            go.SetActive(true);
        }

        // The final pass runs without added text, so a new dress's boosters show plain values;
        // only the cross-wardrobe icon can show an added amount.
        PopulateBonuses(m_recipe, m_newDressLevel, false, true);
        AnimateWardrobeBonus();
    }

    /// <summary>
    /// Upgrade view: every part is shown at once, the old values stay for
    /// m_timeWithOldValuesUpgrade, then the bar fills and the final bonuses follow.
    /// </summary>
    IEnumerator UpdateCoroutineUpgrade()
    {
        // Set correct header
        if (m_newDress != null)
        {
            m_newDress.SetActive(false);
        }
        if (m_upgradeDress != null)
        {
            m_upgradeDress.SetActive(true);
        }

        m_dressNameText.gameObject.SetActive(true);
        m_danceLogo.gameObject.SetActive(true);
        m_dressAmountText.gameObject.SetActive(true);
        m_dressAmountTextBG.gameObject.SetActive(true);


        foreach (GameObject go in m_fillBarObjects)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in m_dressBoosterObjects)
        {
            go.SetActive(true);
        }

        ShowBarFillAmount();

        // Wait some time and then spin bars up to match dress amount
        yield return new WaitForSeconds(m_timeWithOldValuesUpgrade);
        while (!UpdateBarFilling())
        {
            yield return null;
        }

        yield return new WaitForSeconds(m_timeBeforeBonusesUpgrade);

        // By now the working level equals the new level and carries its total quantity. With added
        // text on, bonuses that grew against the baseline show the increase, and
        // AnimateUpgradeBonuses animates them.
        PopulateBonuses(m_recipe, m_workingDressLevel, true, true);

        AnimateUpgradeBonuses();

    }

    /// <summary>
    /// Advances the bar by one frame and returns true only once the bar has reached its target on
    /// the new level.
    /// </summary>
    bool UpdateBarFilling()
    {
        bool finalBarReached = false;
        // The rate is substatsInLevel per m_timeForThisBar seconds, so a full bar takes
        // m_timeForThisBar whatever the level's size.
        m_amountBarFill += m_workingDressLevel.m_substatsInLevel *  Time.deltaTime / m_timeForThisBar;

        if (m_amountBarFill >= m_targetAmountBarFill)
        {
            m_amountBarFill = m_targetAmountBarFill;
            // On a full bar with levels still to cross, the working quantity gains the substats
            // left in the level, e.g. 2 when at 3 of 5, which completes it.
            if (m_amountBarFill >= m_workingDressLevel.m_substatsInLevel && m_workingDressLevel.m_level < m_newDressLevel.m_level)
            {
                m_workingAmount += m_workingDressLevel.m_substatsInLevel - m_workingDressLevel.m_substat;
                m_workingDressLevel = DressLevelManager.Instance.GetLevelForQuantity(m_workingAmount, m_rarity);
                // Level-up effects run alongside while the next bar starts from empty.
                StartCoroutine(BarLevelUp());

                m_amountBarFill = 0f;
                m_targetAmountBarFill = m_workingDressLevel.m_level == m_newDressLevel.m_level ? m_newDressLevel.m_substat : m_workingDressLevel.m_substatsInLevel;
                m_timeForThisBar *= m_levelTimeMultiplier;
            }
            else if (m_workingDressLevel.m_level == m_newDressLevel.m_level)
            {
                // Copies the new level's total quantity, which the upgrade's final bonus pass
                // reads to detect zero quantity.
                m_workingDressLevel.m_totalQuantity = m_newDressLevel.m_totalQuantity;
                finalBarReached = true;
            }
        }

        ShowBarFillAmount();
        return finalBarReached;
    }

    /// <summary>
    /// Animates only visible icons whose added value is above zero, then the cross-wardrobe icon.
    /// </summary>
    void AnimateUpgradeBonuses()
    {
        foreach (BoosterIcon icon in m_boosterIcons)
        {
            if(icon.gameObject.activeSelf && icon.AddedValue > 0)
            {
                icon.TriggerLevelUpAnim();
            }
        }
        AnimateWardrobeBonus();
    }

    void AnimateWardrobeBonus()
    {
        if (m_crossWardrobeBoosterIcon.AddedValue > 0)
        {
            m_crossWardrobeBoosterIcon.TriggerLevelUpAnim();
        }
    }

    /// <summary>
    /// At or past the maximum level it shows a full meter and the max text. Otherwise it shows the
    /// fraction and rounded count, e.g. 2.6 of 5 gives scale 0.52 and 3/5.
    /// </summary>
    void ShowBarFillAmount()
    {
        if (m_workingDressLevel.m_level >= DressLevelManager.Instance.GetMaxLevel(m_rarity))
        {
            m_substatMeter.transform.localScale = new Vector3(1f, 1f, 1f);
            m_substatText.text = DynamicLocalize.Translate("DANCE_LEVEL_MAX");
        }
        else
        {
            float meterFill = m_amountBarFill / m_workingDressLevel.m_substatsInLevel;
            m_substatMeter.transform.localScale = new Vector3(meterFill, 1f, 1f);
            int subStat = (int)Mathf.Round(m_amountBarFill);
            m_substatText.text = subStat.ToString() + "/" + m_workingDressLevel.m_substatsInLevel.ToString();
        }
    }

    /// <summary>
    /// Captures the level at its start, so the text it writes after the delay is that level even if
    /// the bar moves on meanwhile. A level past the maximum does nothing. The sound number rises
    /// from 1 to 4 and then stays at 4.
    /// </summary>
    IEnumerator BarLevelUp()
    {
        int maxLevel = DressLevelManager.Instance.GetMaxLevel(m_rarity);
        int currentLevel = m_workingDressLevel.m_level;

        if (currentLevel > maxLevel)
        {
            yield break;
        }

        Animator anim = m_levelText.GetComponentInParent<Animator>();

        if (anim != null)
        {
            anim.SetTrigger("LevelUp");
        }

        if (m_barFillCounter < 4)
        {
            m_barFillCounter++;
        }
        AkSoundEngine.PostEvent("rehStar" + m_barFillCounter, WwiseAudioEvent.DefaultSoundObject);

        yield return new WaitForSeconds(0.1f);
        string levelstring = DynamicLocalize.Translate("LEVEL");
        m_levelText.text = "<size=16>" + levelstring + "</size>\n" + currentLevel.ToString();

        yield return null;
    }
}
