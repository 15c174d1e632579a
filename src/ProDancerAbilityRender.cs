using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// For use in the amazing pro profile button - this populates the strength slider with ability buttons.
/// </summary>
public class ProDancerAbilityRender : MonoBehaviour
{
  [SerializeField]
  private Slider m_slider;

  [SerializeField]
  private ProDancerAbilityInfo m_abilityInfo;

  [Inject]
  private PlayerInventory m_playerInventory;
  [Inject]
  private GalvodorApiGeneral m_galvodorApiGeneral;

  private CurrentProDancerAbilities m_currentProDancerAbilities = new CurrentProDancerAbilities();

  private List<ProDancerAbilityButton> m_abilityButtons = new List<ProDancerAbilityButton>();

  [SerializeField]
  private ProDancerAbilityButton m_referenceAbilityButton;

  [SerializeField]
  private bool m_showLockedAbilities = true;

  /// <summary>
  /// Recomputes levels into this renderer's own abilities object, separate from the instance that
  /// ProDancers keeps.
  /// </summary>
  public void Populate(ProDancers.ProDancer proDancer)
  {
    // Populates the slider position.
    ProDancerAbilities.GetAbilityLevels(m_galvodorApiGeneral, m_playerInventory, proDancer, m_currentProDancerAbilities);

    if (m_slider != null)
    {
      m_slider.value = m_currentProDancerAbilities.m_sliderValue;
    }

    PopulateAbilityButtons(proDancer);
  }

  /// <summary>
  /// Individually populates the ability buttons from the given pro and the existing information.
  /// </summary>
  /// <param name="proDancer"></param>
  private void PopulateAbilityButtons(ProDancers.ProDancer proDancer)
  {
    // The reference button stays as a hidden template, and the clones are laid out under its
    // parent.
    m_referenceAbilityButton.gameObject.SetActive(false); // disable the reference button

    // Old clones are destroyed on every populate, so repeated calls do not stack buttons.
    foreach(ProDancerAbilityButton abButton in m_abilityButtons)
    {
      // Automatically destroys any existing ability buttons.
      Destroy(abButton.gameObject);
    }

    m_abilityButtons.Clear();

    bool hasAbilities = proDancer.m_abilities != null && proDancer.m_abilities.m_abilities != null && proDancer.m_abilities.m_abilities.Length > 0;

    if (m_slider != null)
    {
      m_slider.gameObject.SetActive(hasAbilities);
    }

    if (!hasAbilities)
    {
      return;
    }

    RectTransform sliderTransform = m_referenceAbilityButton.transform.parent.gameObject.GetComponent<RectTransform>();

    float sliderMinX = sliderTransform.rect.min.x;
    float sliderMaxX = sliderTransform.rect.max.x;

    int count = proDancer.m_abilities.m_abilities.Length;
    for (int i = 0; i < count; i++)
    {
      // Ability index i unlocks at chemistry level i, the same rule PopulateAbilities uses.
      bool enabled = i <= m_currentProDancerAbilities.m_chemistryLevel;
      if (!(enabled || m_showLockedAbilities))
      {
        // If this upgrade is not enabled yet and we're not showing locked abilities, ignore.
        continue;
      }

      ProDancerAbilityButton newButton = Instantiate(m_referenceAbilityButton);

      ProDancerAbilityInfo.AbilityInfo info = m_abilityInfo.SafeGetInfo(proDancer.m_abilities.m_abilities[i].m_ability, proDancer.m_abilities.m_abilities[i].m_specifier);

      newButton.Populate(info, proDancer.m_abilities.m_abilities[i], !enabled);

      newButton.gameObject.SetActive(true);

      // Passing false keeps the prefab's local layout values instead of keeping its world
      // position.
      newButton.transform.SetParent(m_referenceAbilityButton.transform.parent, false);

      RectTransform newTransform = newButton.transform.GetComponent<RectTransform>();
      Vector3 position = newTransform.localPosition;

      // Button centres run from half a width inside the left edge to half a width inside the right
      // edge. Example: a rect from -100 to 100 with width 20 gives a start of -90 and a span of
      // 180, so the centres go from -90 to 90.
      float sliderStart = sliderMinX + newTransform.rect.width * 0.5f;
      float sliderEnd = sliderMaxX - sliderMinX - newTransform.rect.width;

      // With a single ability, count - 1 is zero, so that button is placed at the start.
      position.x = count > 1 ? sliderStart + sliderEnd * i / (count - 1) : sliderStart;
      newTransform.localPosition = position;

      m_abilityButtons.Add(newButton);
    }
  }
}
