using UnityEngine;
using FullInspector;
using System.Collections.Generic;

/// <summary>
/// Allows mapping from an ability to an icon and popup term.
/// </summary>
public class ProDancerAbilityInfo : BaseBehavior
{
  public AbilityInfo m_defaultInfo;
  [SerializeField]
  public Dictionary<ProDancerAbilityType, AbilityInfo> m_abilityInfo;
  public Dictionary<string, Sprite> m_specifierLookup;

  /// <summary>
  /// Falls back to the default info when no map exists or the type is missing.
  /// </summary>
  public AbilityInfo SafeGetInfo(ProDancerAbilityType abilityType, string specifier)
  {
    AbilityInfo info = null;
    if (m_abilityInfo != null)
    {
      m_abilityInfo.TryGetValue(abilityType, out info);
      if (info != null)
      {
        Sprite specifierImage;
        if (!string.IsNullOrEmpty(specifier) && m_specifierLookup != null && m_specifierLookup.TryGetValue(specifier, out specifierImage))
        {
          // A copy carries the specifier's sprite, so the type's shared info keeps its own image;
          // an unmatched specifier keeps the type's image.
          info = new AbilityInfo { m_popupTerm = info.m_popupTerm, m_image = specifierImage };
        }
        return info;
      }
    }
    return m_defaultInfo;
  }

  [System.Serializable]
  public class AbilityInfo
  {
    public string m_popupTerm;
    public Sprite m_image;
  }
}
