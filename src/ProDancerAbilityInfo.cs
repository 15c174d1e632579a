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
        if (!string.IsNullOrEmpty(specifier))
        {
          // Writes into the shared AbilityInfo instance, so the specifier sprite replaces the
          // type's image for every later caller. An unmatched specifier sets the image to null,
          // and a null lookup table throws here.
          m_specifierLookup.TryGetValue(specifier, out info.m_image);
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
