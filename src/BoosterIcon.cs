/*
 * Shows one costume bonus as a UI icon: a sprite, a value text formatted by ValueType, an optional
 * "+N" text and a "new" label. PopulateBombIcon picks the sprite from the bonus's bomb list and
 * sets ValueType and BaseValue. EnableAddedText then records a pending increase, and
 * ShowFinalValue folds that increase into the main text and hides the "+N". Reset hides the object
 * and zeroes both values. Half-integer values are stored at double scale and halved, rounding up,
 * only when shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoosterIcon : MonoBehaviour
{
    /// <summary>
    /// PopulateBombIcon compares these values with "&gt;", so a larger number wins, and it casts
    /// the chosen value straight into an index of the sprite list, so the order of 0 to 8 must
    /// match that list.
    /// </summary>
    public enum BombBoostIconType
    {
        Nothing = -1,
        Line = 0,
        Corner = 1,
        Colour = 2,
        LineLine = 3,
        CornerLine = 4,
        CornerCorner = 5,
        LineColour = 6,
        CornerColour = 7,
        ColourColour = 8,
    }

    /// <summary>
    /// Chooses how SetValueText formats a number, and whether EnableAddedText and ShowFinalValue
    /// halve or double values.
    /// </summary>
    public enum ValueTypeEnum
    {
        Integer,
        AddPercentage,
        Multiply,
        Add,
        HalfInteger
    }

    [SerializeField]
    private Image m_boosterImage = null;

    [SerializeField]
    private Text m_boosterText = null;

    [SerializeField]
    private Text m_boosterAddedText = null;

    [SerializeField]
    private GameObject m_newLabel = null;

    [SerializeField]
    private Animator m_addedTextAnimator = null;

    public int BaseValue { get; set; }
    public int AddedValue { get; set; }
    public ValueTypeEnum ValueType { get; set; }
    public BombBoostIconType BombBoostIcon { get; set; }

    public CostumeBonusType m_bonusType;

    /// <summary>
    /// Turns the new label back on but leaves ValueType, BombBoostIcon and the sprite as they were.
    /// </summary>
    public void Reset()
    {
        gameObject.SetActive(false);

        m_boosterAddedText.gameObject.SetActive(false);
        m_newLabel.SetActive(true);

        BaseValue = 0;
        AddedValue = 0;
    }

    public void EnableNewLabel(bool enable)
    {
        m_newLabel.SetActive(enable);
    }

    public void EnableAddedText(bool enable, int amountDiff)
    {
        m_boosterAddedText.gameObject.SetActive(enable);

        // An odd count rounds up, so an amountDiff of 3 becomes 2 and an amountDiff of 4 also
        // becomes 2.
        if (ValueType == ValueTypeEnum.HalfInteger)
        {
            amountDiff = (amountDiff + 1) / 2;
        }

        m_boosterAddedText.text = "+" + amountDiff.ToString();

        // AddedValue keeps the already-halved amount, and ShowFinalValue doubles it back before
        // adding it to BaseValue.
        AddedValue = amountDiff;
    }

    public bool HasText()
    {
        return m_boosterText != null;
    }

    public void TriggerLevelUpAnim()
    {
        m_addedTextAnimator.SetTrigger("LevelUp");
    }

    public string GetText()
    {
        if (m_boosterText == null)
        {
            return string.Empty;
        }

        return m_boosterText.text;
    }

    public void SetValueText(int value)
    {
        if (m_boosterText != null)
        {
            switch (ValueType)
            {
                case ValueTypeEnum.AddPercentage:
                    // The value counts from a base of 100, so 125 is shown as "+25%".
                    m_boosterText.text = "+" + (value - 100).ToString() + "%";
                    break;
                case ValueTypeEnum.Multiply:
                    m_boosterText.text = "x" + value.ToString();
                    break;
                case ValueTypeEnum.Add:
                    m_boosterText.text = "+" + value.ToString();
                    break;
                case ValueTypeEnum.HalfInteger:
                    // Same rounding as EnableAddedText: 5 shows as "3" and 4 shows as "2".
                    m_boosterText.text = ((value + 1) / 2).ToString();
                    break;
                default:
                    m_boosterText.text = value.ToString();
                    break;
            }
        }
    }

    public void ShowFinalValue()
    {
        // For HalfInteger, BaseValue is a raw count and AddedValue is already halved, so
        // AddedValue is doubled first. For example, a base of 4 and an added value of 2 give 8,
        // which is shown as "4".
        SetValueText(ValueType == ValueTypeEnum.HalfInteger ? BaseValue + AddedValue * 2 : BaseValue + AddedValue);
        m_boosterAddedText.gameObject.SetActive(false);
    }

    public void SetSprite(Sprite sprite)
    {
        if (m_boosterImage != null)
        {
            m_boosterImage.sprite = sprite;
        }
    }

    /// <summary>
    /// Walks the bonus's bomb entries in order to pick one combined bomb icon. The icon's value is
    /// the number of entries.
    /// </summary>
    public void PopulateBombIcon(CostumeBonus costumeBonus, List<Sprite> spriteList)
    {
        m_bonusType = costumeBonus.m_bonus;

        Booster.BoosterType highestPriorityBooster = Booster.BoosterType.Nothing;

        BombBoostIconType bombBoostIconType = BombBoostIconType.Nothing;
        ValueTypeEnum valueType = ValueTypeEnum.Integer;

        for (int i = 0; i < costumeBonus.m_dressBoosterBombs.Count; i++)
        {
            BombBoostIconType currentBombBoostIconType = BombBoostIconType.Nothing;

            switch (costumeBonus.m_dressBoosterBombs[i].m_booster)
            {
                case Booster.BoosterType.VerticalBomb:
                case Booster.BoosterType.HorizontalBomb:
                    currentBombBoostIconType = BombBoostIconType.Line;

                    // An entry with any spawn-next-to-previous flag is paired with the previous
                    // entry. Its icon becomes a combination chosen by the previous entry's type,
                    // and from then on the whole icon uses HalfInteger values.
                    if (costumeBonus.m_dressBoosterBombs[i].m_spawnAbovePrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnBelowPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnLeftPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnRightPrevious)
                    {
                        valueType = ValueTypeEnum.HalfInteger;

                        // If there is no previous bomb type, or it is not one of these three, the
                        // entry stays a plain Line icon.
                        switch (highestPriorityBooster)
                        {
                            case Booster.BoosterType.VerticalBomb:
                            case Booster.BoosterType.HorizontalBomb:
                                currentBombBoostIconType = BombBoostIconType.LineLine;
                                break;
                            case Booster.BoosterType.CornerBomb:
                                currentBombBoostIconType = BombBoostIconType.CornerLine;
                                break;
                            case Booster.BoosterType.ColourBomb:
                                currentBombBoostIconType = BombBoostIconType.LineColour;
                                break;
                        }
                    }
                    break;
                case Booster.BoosterType.CornerBomb:
                    currentBombBoostIconType = BombBoostIconType.Corner;

                    // Same pairing as for line bombs, but the combination is taken from the corner
                    // bomb's side.
                    if (costumeBonus.m_dressBoosterBombs[i].m_spawnAbovePrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnBelowPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnLeftPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnRightPrevious)
                    {
                        valueType = ValueTypeEnum.HalfInteger;

                        switch (highestPriorityBooster)
                        {
                            case Booster.BoosterType.VerticalBomb:
                            case Booster.BoosterType.HorizontalBomb:
                                currentBombBoostIconType = BombBoostIconType.CornerLine;
                                break;
                            case Booster.BoosterType.CornerBomb:
                                currentBombBoostIconType = BombBoostIconType.CornerCorner;
                                break;
                            case Booster.BoosterType.ColourBomb:
                                currentBombBoostIconType = BombBoostIconType.CornerColour;
                                break;
                        }
                    }
                    break;
                case Booster.BoosterType.ColourBomb:
                    currentBombBoostIconType = BombBoostIconType.Colour;

                    // Same pairing again for a colour bomb, with the combination taken from the
                    // colour bomb's side.
                    if (costumeBonus.m_dressBoosterBombs[i].m_spawnAbovePrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnBelowPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnLeftPrevious ||
                        costumeBonus.m_dressBoosterBombs[i].m_spawnRightPrevious)
                    {
                        valueType = ValueTypeEnum.HalfInteger;

                        switch (highestPriorityBooster)
                        {
                            case Booster.BoosterType.VerticalBomb:
                            case Booster.BoosterType.HorizontalBomb:
                                currentBombBoostIconType = BombBoostIconType.LineColour;
                                break;
                            case Booster.BoosterType.CornerBomb:
                                currentBombBoostIconType = BombBoostIconType.CornerColour;
                                break;
                            case Booster.BoosterType.ColourBomb:
                                currentBombBoostIconType = BombBoostIconType.ColourColour;
                                break;
                        }
                    }
                    break;
            }

            // The highest enum value across all entries is kept. For example, a Line entry
            // followed by a paired Corner entry gives CornerLine (4), which beats both Line (0)
            // and Corner (1).
            if (currentBombBoostIconType > bombBoostIconType)
            {
                bombBoostIconType = currentBombBoostIconType;
            }

            highestPriorityBooster = costumeBonus.m_dressBoosterBombs[i].m_booster;
        }

        BombBoostIcon = bombBoostIconType;
        SetSprite(spriteList[(int)bombBoostIconType]);

        // Each entry counts once. When the value type is HalfInteger, two paired bombs are shown
        // as "1".
        int boosterValue = costumeBonus.m_dressBoosterBombs.Count;

        ValueType = valueType;
        BaseValue = boosterValue;
        SetValueText(boosterValue);
    }
}
