/*
 * Turns owned item quantities into dress levels, using per-rarity stat gradient tables on a scene
 * object named DressLevelParameters. GetQuantity reads the inventory and reports a single
 * exclusive item as ExclusiveDressCount. GetLevelForQuantity maps a quantity onto a clamped level,
 * substat and fill fraction. GetWardrobeFanMultiplier sums fan bonuses over owned items. Only
 * GetLevelForQuantity finds the parameters object, so GetQuantityForLevel and GetMaxLevel need it
 * to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides the four stats that accompany clothing levels
/// * substat, level, substats in level, and substat fraction
/// </summary>
public class DressLevelManager : BRIBERO.Singleton<DressLevelManager>
{
  DressLevelParameters m_dressLevelParameters;

  public static int ExclusiveDressCount
  {
    get
    {
      return 100;
    }
  }

  int m_baseLevel = 1;

  /// <summary>
  /// Looks the object up by name once and caches it; a missing object makes GetComponent throw.
  /// </summary>
  private void EnsureDressLeveParameters()
  {
    if (m_dressLevelParameters == null)
    {
      m_dressLevelParameters = GameObject.Find("DressLevelParameters").GetComponent<DressLevelParameters>();
    }
  }

  public int GetQuantity(PlayerInventory playerInventory, string itemName)
  {
    if (playerInventory == null)
    {
      return 0;
    }

    PlayerInventory.InventoryItemInfo item;
    if (playerInventory.Items.TryGetValue(itemName, out item))
    {
      // An owned exclusive item with quantity 1 reports 100, which pushes its level up its table.
      if (item.quantity == 1 && ExclusiveDressCheck(itemName))
      {
        return ExclusiveDressCount;
      }
      else
      {
        return item.quantity;
      }
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Checks only the female customisation clothing data. It returns false if any link in that chain
  /// is null or the recipe is not found.
  /// </summary>
  public bool ExclusiveDressCheck(string itemName)
  {
    CharacterCustomisationLink charCustomisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
    CharacterCustomisationData charCustomReference = charCustomisation != null ? charCustomisation.Data : null;

    ClothingDataOp dataOp = charCustomReference != null ? charCustomReference.m_clothes : null;
    if (dataOp != null)
    {
      ClothingRecipe recipe;
      dataOp.TryGetItem(itemName, out recipe);

      if (recipe != null && recipe.m_rarity == ItemRarity.Exclusive)
      {
        return true;
      }
    }
    return false;
  }

  public DressLevel GetLevel(PlayerInventory playerInventory, string itemName, ItemRarity rarity)
  {
    int quantity = GetQuantity(playerInventory, itemName);

    DressLevel level = GetLevelForQuantity(quantity, rarity);
    return level;
  }

  public DressLevel GetLevelForQuantity(int quantity, ItemRarity rarity)
  {
    EnsureDressLeveParameters();

    DressLevel level = new DressLevel();

    List<StatGradients.GradientElement> dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;

    // Rare and Legendary have their own tables. Every other rarity, Exclusive included, uses the
    // default table, as does a null rarity table.
    switch (rarity)
    {
      case ItemRarity.Rare:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsRare.m_gradients;
        break;
      case ItemRarity.Legendary:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsLegendary.m_gradients;
        break;
    }

    if (dressLevelGradients == null)
    {
      dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;
    }

    var mainStat = StatGradients.CalculateMainStat(dressLevelGradients, quantity);
    // Keeps mainStat a valid row index. With 10 rows, a computed 12 becomes 9; Exclusive caps at 4
    // because its maximum level is 5.
    if (mainStat >= GetMaxLevel(rarity))
    {
      mainStat = GetMaxLevel(rarity) - 1;
    }

    level.m_totalQuantity = quantity;

    // Zero quantity is level 1 with no substats, but still reads the row total from mainStat.
    if (quantity == 0)
    {
      level.m_level = m_baseLevel;
      level.m_substat = 0;
    }
    else
    {
      level.m_level = mainStat + m_baseLevel;
      level.m_substat = (int)StatGradients.GetRowAbsolute(dressLevelGradients, quantity, mainStat);
    }

    level.m_substatsInLevel = (int)dressLevelGradients[mainStat].NewSubPointsForNextPoint;
    // Keeps the fraction at or below 1.
    if (level.m_substat > level.m_substatsInLevel)
    {
      level.m_substat = level.m_substatsInLevel;
    }

    // For example, 3 substats of 8 give 0.375.
    level.m_substatFraction = (float)level.m_substat / (float)level.m_substatsInLevel;

    return level;
  }

  /// <summary>
  /// Level index 0 needs a single item; above that, the total substat points from the row below are
  /// used, so index n reads row n-1. No lazy parameter lookup is done here.
  /// </summary>
  public int GetQuantityForLevel(int levelIndex, ItemRarity rarity)
  {
    if (levelIndex == 0)
    {
      return 1;
    }
    List<StatGradients.GradientElement> dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;

    switch (rarity)
    {
      case ItemRarity.Rare:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsRare.m_gradients;
        break;
      case ItemRarity.Legendary:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsLegendary.m_gradients;
        break;
    }

    if (dressLevelGradients == null)
    {
      dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;
    }

    var mainStat = (int)dressLevelGradients[levelIndex - 1].TotSubPointsForNextPoint;

    return mainStat;
  }

  /// <summary>
  /// Exclusive returns 5 without reading a table; other rarities return their table's row count.
  /// </summary>
  public int GetMaxLevel(ItemRarity rarity)
  {
    List<StatGradients.GradientElement> dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;

    switch (rarity)
    {
      case ItemRarity.Rare:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsRare.m_gradients;
        break;
      case ItemRarity.Legendary:
        dressLevelGradients = m_dressLevelParameters.m_dressLevelGradientsLegendary.m_gradients;
        break;
      case ItemRarity.Exclusive:
        return 5;
    }

    if (dressLevelGradients == null)
    {
      dressLevelGradients = m_dressLevelParameters.m_dressLevelGradients.m_gradients;
    }

    return dressLevelGradients.Count;
  }

  /// <summary>
  /// Sums CrossWardrobeFans bonuses of owned items whose recipe dance matches. The 1-based level
  /// becomes a 0-based bonus index. The total is offset by 100, so no bonuses returns 100.
  /// </summary>
  public int GetWardrobeFanMultiplier(PlayerInventory playerInventory, DanceScript.DanceType dance, ClothingDataInterface clothingRecipes)
  {
    int result = 0;

    foreach (KeyValuePair<string, ClothingRecipe> recipes in clothingRecipes)
    {
      var itemName = recipes.Key;
      var quantity = GetQuantity(playerInventory, itemName);

      if (quantity > 0)
      {
        var recipe = recipes.Value;
        var level = GetLevel(playerInventory, itemName, recipe.m_rarity);
        if (recipe.m_dance == dance)
        {
          var levelForBonus = level.m_level <= 0 ? 0 : level.m_level - 1;
          CostumeBonus costumeFanBonus = recipe.GetBonus(levelForBonus, CostumeBonusType.CrossWardrobeFans, 0);
          if (costumeFanBonus != null)
          {
            result += costumeFanBonus.m_bonusAmount;
          }
        }
      }
    }

    return result + 100;
  }

  /// <summary>
  /// Contains the four stats that accompany clothing levels
  /// * substat, level, substats in level, and substat fraction
  /// </summary>
  public class DressLevel
  {
    /// <summary>
    /// Quantity the level was computed from, including the exclusive substitution.
    /// </summary>
    public int m_totalQuantity;
    public int m_level;
    public int m_substat;
    public int m_substatsInLevel;
    /// <summary>
    /// Substat over substats in level, at most 1 because of the clamp in GetLevelForQuantity.
    /// </summary>
    public float m_substatFraction;
  }
}
