using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using Zenject;
using BRIBERO;

/// <summary>
/// Contains a list of pro dancers.
/// </summary>
public class ProDancers : BaseBehavior
{
  [System.Serializable]
  public class ProDancer
  {
    public string m_id;
    public string m_name;
    public Sprite m_proImage;
    public ProDancerType m_proType;
    [AssetStringAttribute(typeof(Texture))]
    public string m_thumbnail;
    public string m_infoTerm;
    public bool m_locked;
    public bool m_visibleInWardrobeOnlyIfOwned;
    public string m_inventoryId;
    public CharacterData m_characterData;
    public ProDancerAbilities m_abilities;
    public Vector3 m_scale = new Vector3(1, 1, 1);
  }

  public enum ProDancerType
  {
    alonzo,
    malePro,
    femalePro,
    aliana
  }

  [SerializeField]
  private ProDancer[] m_proDancersArray;
  [SerializeField]
  private ProDancer[] m_fakeProDancersArray;

  /// <summary>
  /// The last ProDancers to run Awake becomes the instance. Before that, Instance is null.
  /// </summary>
  private static ProDancers s_instance;
  private CurrentProDancerAbilities m_currentProDancerAbilities = new CurrentProDancerAbilities();

  public static ProDancers Instance
  {
    get
    {
      return s_instance;
    }
  }

  private Dictionary<string, ProDancer> m_proLookup = new Dictionary<string, ProDancer>();

  void Awake()
  {
    s_instance = this;
    for (int i = 0; i < m_proDancersArray.Length; i++)
    {
      // A duplicate id overwrites the earlier entry. Fake pro dancers are never added to the
      // lookup.
      m_proLookup[m_proDancersArray[i].m_id] = m_proDancersArray[i];
    }
  }

  public bool IsProDancer(string id)
  {
    if(string.IsNullOrEmpty(id))
    {
      return false;
    }
    bool result = m_proLookup.ContainsKey(id);
    return result;
  }

  /// <summary>
  /// Returns the pro dancer with the specified id, or else Alonzo if none match.
  /// </summary>
  public ProDancer GetProDancer(string id)
  {
    if (string.IsNullOrEmpty(id))
    {
      // "ALONZO" is the fallback id, so a null result only happens if that entry is missing from
      // the list.
      id = "ALONZO";
    }
    ProDancer result;
    m_proLookup.TryGetValue(id, out result);

    if (result == null)
    {
      m_proLookup.TryGetValue("ALONZO", out result);
    }
    return result;
  }

  /// <summary>
  /// Takes an ID and return the pro dancer if the pro dancer is in the list or else will return the default one
  /// of the given gender
  /// </summary>
  /// <param name="id"></param>
  /// <param name="male"></param>
  /// <returns></returns>
  public ProDancer SafeGetProDancer(string id, bool male)
  {
    // Unknown ids fall back by sex to ALONZO or ALIANA, instead of always to ALONZO as
    // GetProDancer does.
    if(IsProDancer(id))
    {
      return GetProDancer(id);
    }
    if(male)
    {
      return GetProDancer("ALONZO");
    }
    else
    {
      return GetProDancer("ALIANA");
    }
  }

  /// <summary>
  /// Returns pro dancer or null based on player inventory id.
  /// </summary>
  /// <param name="invId"></param>
  /// <returns></returns>
  public ProDancer GetProDancerByInventoryId(string invId)
  {
    for (int i = 0; i < m_proDancersArray.Length; i++)
    {
      // Returns the first match in array order, so duplicate inventory ids hide the later dancers.
      if (m_proDancersArray[i].m_inventoryId == invId)
      {
        return m_proDancersArray[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Returns all pro dancers that match the given type.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public List<ProDancer> GetProDancersOfType(ProDancerType type)
  {
    List<ProDancer> result = new List<ProDancer>();

    for (int i = 0; i < m_proDancersArray.Length; i++)
    {
      if (m_proDancersArray[i].m_proType == type)
      {
        result.Add(m_proDancersArray[i]);
      }
    }

    return result;
  }

  /// <summary>
  /// Returns all pro dancers that are unlocked.
  /// </summary>
  /// <returns></returns>
  public List<ProDancer> GetUnlockedProDancers()
  {
    List<ProDancer> result = new List<ProDancer>();

    for (int i = 0; i < m_proDancersArray.Length; i++)
    {
      if (!m_proDancersArray[i].m_locked)
      {
        result.Add(m_proDancersArray[i]);
      }
    }

    return result;
  }

  /// <summary>
  /// Number of pros we have in the game.
  /// </summary>
  /// <returns></returns>
  public int GetNumberOfProDancers()
  {
    return m_proDancersArray.Length;
  }

  /// <summary>
  /// Loads the partner dance related data from the given pro dancer into the given dancer,
  /// as it should be wherever a partner dancer is used.
  /// </summary>
  /// <param name="pro"></param>
  /// <param name="data"></param>
  public void FillInProDancerFeatures(ProDancer pro, ref CharacterData data)
  {
    data.headId = pro.m_characterData.headId;
    data.hairId = pro.m_characterData.hairId;
    data.eyesId = pro.m_characterData.eyesId;
    data.skinClrId = pro.m_characterData.skinClrId;
    data.eyesClrId = pro.m_characterData.eyesClrId;
    data.hairClrId = pro.m_characterData.hairClrId;

    // Makeup is copied only for male pros; female pros keep the dancer's own makeup.
    if (IsMale(pro))
    {
      data.makeupId = pro.m_characterData.makeupId;
    }
  }

  /// <summary>
  /// Given a valid character description, replaces partner dance related features with the given defaults.
  /// </summary>
  /// <param name="data"></param>
  /// <param name="defaults"></param>
  /// <param name="male"></param>
  public void RemoveProDancerFeatures(ref CharacterData data, ref CharacterData defaults, bool male)
  {
    data.headId = defaults.headId;
    data.hairId = defaults.hairId;
    data.eyesId = defaults.eyesId;
    data.skinClrId = defaults.skinClrId;
    data.eyesClrId = defaults.eyesClrId;
    data.hairClrId = defaults.hairClrId;

    // Unlike the fill step, makeup is always reset here, whatever the value of male.
    data.makeupId = defaults.makeupId;
  }

  /// <summary>
  /// Simply checks the pro dancer type.
  /// </summary>
  /// <param name="proDancer"></param>
  /// <returns></returns>
  public bool IsMale(ProDancer proDancer)
  {
    // Every type except femalePro and aliana counts as male, including any value added later.
    switch (proDancer.m_proType)
    {
      case ProDancerType.femalePro:
      case ProDancerType.aliana:
        return false;
      default:
        return true;
    }
  }

  /// <summary>
  /// Simple filter that given a reference instance, returns the list of ones that can be used with it.
  /// </summary>
  /// <param name="reference"></param>
  /// <returns></returns>
  public List<ProDancer> GetWardrobeVisibleProDancersMatchingSex(ProDancer reference, PlayerInventory playerInventory)
  {
    bool male = IsMale(reference);

    List<ProDancer> result = new List<ProDancer>();

    for(int i = 0; i < m_proDancersArray.Length; i++)
    {
      bool otherMale = IsMale(m_proDancersArray[i]);
      if (otherMale == male)
      {
        bool visible = true;
        // Dancers flagged this way appear only once the player owns their inventory item.
        if (m_proDancersArray[i].m_visibleInWardrobeOnlyIfOwned)
        {
          bool owns = playerInventory.HasAnyOf(m_proDancersArray[i].m_inventoryId);
          if (!owns)
          {
            visible = false;
          }
        }
        if (visible)
        {
          result.Add(m_proDancersArray[i]);
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Calculates the current energy tariffs, including pro-dancer abilities, and sets the player profile
  /// to these new values.
  /// </summary>
  /// <param name="playerProfile"></param>
  /// <param name="playerInventory"></param>
  /// <param name="proDancer"></param>
  public void UpdateCurrentProDancerAbilities(PlayerProfile playerProfile, GalvodorApiGeneral galvodorApiGeneral, PlayerInventory playerInventory, ProDancer proDancer, bool initialSetup)
  {
    int currentRate = -1;
    int currentMax = -1;

    playerProfile.GetEnergyTariffs(out currentRate, out currentMax);

    // This refreshes the cached abilities that CurrentProHasAbility, BonusMoves and FanBoost read,
    // so it must run before those are used for a new pro or chemistry level.
    ProDancerAbilities.GetAbilityLevels(galvodorApiGeneral, playerInventory, proDancer, m_currentProDancerAbilities);

    ProDancerAbility proRate = CurrentProHasAbility(ProDancerAbilityType.FasterEnergyRecovery);
    ProDancerAbility proMax = CurrentProHasAbility(ProDancerAbilityType.HigherEnergyCap);

    int targetRate = (proRate == null) ? 0 : proRate.m_amount;
    int targetMax = (proMax == null) ? 0 : proMax.m_amount;

    // Ability amounts are added to the base tariffs, so missing abilities leave just the base
    // values.
    targetRate += EnergyTariffABTest.BaseRateTariff();
    targetMax += EnergyTariffABTest.BaseMaxTariff();

    // Writes only on change, so the profile is not updated needlessly.
    bool updated = (currentRate != targetRate || currentMax != targetMax);
    if (updated)
    {
      playerProfile.SetEnergyTariffs(targetRate, targetMax);
    }
  }

  public ProDancerAbility CurrentProHasAbility(ProDancerAbilityType type, string specifier = null)
  {
    int count = m_currentProDancerAbilities.m_abilities.Count;
    // The search walks from the end, so with duplicates the highest unlocked level wins.
    for (int i = count - 1; i >= 0; i--)
    {
      ProDancerAbility ability = m_currentProDancerAbilities.m_abilities[i];
      if (ability.m_ability == type)
      {
        if (string.IsNullOrEmpty(specifier))
        {
          // If there's no requirement on the specifier, returns the first one.
          return ability;
        }
        else if (specifier == ability.m_specifier)
        {
          return ability;
        }
      }
    }
    return null;
  }

  public int BonusMoves(GameManager.CoreLoopTypeEnum coreLoopType)
  {
    ProDancerAbility result = null;
    // Other core loop types get no bonus moves.
    switch (coreLoopType)
    {
      case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
        result = CurrentProHasAbility(ProDancerAbilityType.TrainingExtraMoves);
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceTraining:
        result = CurrentProHasAbility(ProDancerAbilityType.RehearsalExtraMoves);
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceShow:
        result = CurrentProHasAbility(ProDancerAbilityType.LiveShowExtraMoves);
        break;
    }
    if(result == null)
    {
      return 0;
    }
    else
    {
      return result.m_amount;
    }
  }

  public int FanBoost(GameManager.CoreLoopTypeEnum coreLoopType, DanceScript.DanceType danceType)
  {
    ProDancerAbility boost = null;
    ProDancerAbility danceTypeBoost = null;
    // The dance type's abbreviation is the specifier key for dance-specific fan boosts.
    string danceTypeKey = DanceScript.DanceToDanceNameAbbreviation(danceType);
    int result = 0;

    switch (coreLoopType)
    {
      case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceTraining:
        boost = CurrentProHasAbility(ProDancerAbilityType.RehearsalFanBoost);
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceShow:
        boost = CurrentProHasAbility(ProDancerAbilityType.LiveShowFanBoost);
        break;
    }

    switch (coreLoopType)
    {
      case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceTraining:
        danceTypeBoost = CurrentProHasAbility(ProDancerAbilityType.DanceFanBoost, danceTypeKey);
        break;
      case GameManager.CoreLoopTypeEnum.FullDanceShow:
        danceTypeBoost = CurrentProHasAbility(ProDancerAbilityType.DanceFanBoost, danceTypeKey);
        break;
    }
    
    // A general boost and a dance-type boost add together, so both can apply at once.
    if(boost != null)
    {
      result += boost.m_amount;
    }
    if(danceTypeBoost != null)
    {
      result += danceTypeBoost.m_amount;
    }
    return result;
  }

  // Raised every time the user has been marked as having validated against a chemistry level.
  // This is a source of truth for the local cache, ignoring server validation.
  public void IncreaseCachedChemistry(int amount)
  {
    // This lowers the remaining chemistry by exactly one, whatever amount is passed, and it can go
    // below zero.
    m_currentProDancerAbilities.m_upgradeChemistry--;
  }

  // Remaining number of retakes that the player will have progress towards.
  public int ChemistryUpgradeAmount()
  {
    return m_currentProDancerAbilities.m_upgradeChemistry;
  }
}
