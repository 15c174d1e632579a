using System.Collections.Generic;
using UnityEngine;
using Zenject;
using FullInspector;

/// <summary>
/// One ability unlocked at a chemistry level; the specifier narrows it, for example to a dance
/// type, and the amount is its strength.
/// </summary>
[System.Serializable]
public class ProDancerAbility
{
  public ProDancerAbilityType m_ability;
  public string m_specifier;
  public int m_amount;
}

/// <summary>
/// This wrapper class is required to differentiate between a dictionary<..> being inspected in a behaviour.
/// </summary>
public class CurrentProDancerAbilities
{
  public List<ProDancerAbility> m_abilities = new List<ProDancerAbility>();
  public float m_sliderValue;
  public int m_chemistryLevel;
  public int m_upgradeCost;
  public int m_upgradeChemistry;
}

/// <summary>
/// Container for the strength changes to a specific pro dancer.
/// </summary>
public class ProDancerAbilities : MonoBehaviour
{
  public ProDancerAbility[] m_abilities;

  /// <summary>
  /// Get a list of all of the active abilities for the current chemistry level, as well as your progress to the next level.
  /// </summary>
  /// <param name="galvodorApiGeneral"></param>
  /// <param name="playerInventory"></param>
  /// <param name="dancer"></param>
  /// <param name="currentAbilities"></param>
  public static void GetAbilityLevels(GalvodorApiGeneral galvodorApiGeneral, PlayerInventory playerInventory, ProDancers.ProDancer dancer, CurrentProDancerAbilities currentAbilities)
  {
    // The chemistry thresholds come from the server costs for this dancer, and the display
    // abilities come from the dancer asset.
    ProDancerCosts costsObject = galvodorApiGeneral.ServerInfo.GetProDancerCosts(dancer.m_id);

    currentAbilities.m_abilities.Clear();

    // The owned count of the dancer's inventory item is the chemistry value.
    int x = playerInventory.GetQuantityOf(dancer.m_inventoryId);

    // reduce x by one to make the first level show at 0 instead of 1, so its maximum is an exclusive bound and not an inclusive one
    // The player still has the counts, but this display level is now zero to 1 inclusive instead of 1 to 2.
    if (x > 0)
    {
      x--;
    }

    int costOfLastLevel = 0;
    // Thresholds are cumulative and assumed to be ascending. Example: with thresholds 3, 7, 12 and
    // x = 5, the level is 1, the ratio is (5-3)/(7-3) = 0.5, the slider is (0.5+1)/3 = 0.5, the
    // cost is ceil(0.5 * fullCost), and 2 chemistry is still needed.
    for (int i = 0; i < costsObject.m_strengths.Length; i++)
    {
      int levelMax = costsObject.m_strengths[i].m_chemistry;
      if (x < levelMax)
      {
        float delta = x - costOfLastLevel;
        // If two thresholds are equal, total is zero, but the earlier check x < levelMax then
        // fails, so there is never a division by zero here.
        float total = levelMax - costOfLastLevel;
        float ratio = delta / total;
        float slider = (ratio + i) / costsObject.m_strengths.Length;
        currentAbilities.m_sliderValue = slider;
        float remaining = 1f - ratio;

        currentAbilities.m_chemistryLevel = i;
        currentAbilities.m_upgradeCost = Mathf.CeilToInt(remaining * costsObject.m_strengths[i].m_fullCost);
        currentAbilities.m_upgradeChemistry = levelMax - x;

        // no upgrade for a dancer without abilities
        if (dancer.m_abilities == null)
        {
          currentAbilities.m_upgradeCost = -1;
        }
        else
        {
          dancer.m_abilities.PopulateAbilities(dancer, currentAbilities);
        }

        return;
      }
      costOfLastLevel = levelMax;
    }

    // Reached once x passes every threshold, or right away when there are no strengths.
    currentAbilities.m_chemistryLevel = costsObject.m_strengths.Length; // one more than the indices, maxed out - at least level n of n.
    currentAbilities.m_sliderValue = 1; // at max level, full bar.
    currentAbilities.m_upgradeCost = -1; // no more upgrade costs.
    currentAbilities.m_upgradeChemistry = 0;
    if (dancer.m_abilities != null)
    {
      dancer.m_abilities.PopulateAbilities(dancer, currentAbilities);
    }
  }

  private void PopulateAbilities(ProDancers.ProDancer dancer, CurrentProDancerAbilities currentAbilities)
  {
    // Level n unlocks abilities 0 to n, capped at the number of abilities configured.
    for (int i = 0; i < currentAbilities.m_chemistryLevel + 1 && i < m_abilities.Length; i++)
    {
      currentAbilities.m_abilities.Add(m_abilities[i]);
    }
  }
}
