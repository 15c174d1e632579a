// A pro dancer's abilities, in the wardrobe's pro dancer panel and its info canvas: the
// strength slider with the reference ability button that ProDancerAbilityRender clones along it
// (its icon, its locked overlay, and its popup naming the ability, opened by a tap), and the
// ability info that gives each ability its icon and popup term.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ProDancerAbilityPanel
{
	public static ProDancerAbilityRender Add(GameObject parent)
	{
		ProDancerAbilityRender render = Placeholders.Child<ProDancerAbilityRender>(parent, "Abilities");
		Slider slider = Placeholders.Child<Slider>(render.gameObject, "Slider");
		slider.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 40f);
		Placeholders.Set(render, "m_slider", slider);

		ProDancerAbilityInfo info = render.gameObject.AddComponent<ProDancerAbilityInfo>();
		info.m_defaultInfo = new ProDancerAbilityInfo.AbilityInfo { m_image = Placeholders.Sprite("Ability") };
		info.m_specifierLookup = new Dictionary<string, Sprite>();
		info.m_abilityInfo = new Dictionary<ProDancerAbilityType, ProDancerAbilityInfo.AbilityInfo>();
		foreach (ProDancerAbilityType type in new[] { ProDancerAbilityType.HigherEnergyCap, ProDancerAbilityType.RehearsalExtraMoves })
			info.m_abilityInfo[type] = new ProDancerAbilityInfo.AbilityInfo { m_popupTerm = "PRO_ABILITY_" + type, m_image = Placeholders.Sprite(type.ToString()) };
		Placeholders.Set(render, "m_abilityInfo", info);

		ProDancerAbilityButton button = Placeholders.Child<ProDancerAbilityButton>(slider.gameObject, "Ability");
		button.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(60f, 60f);
		Placeholders.Set(button, "m_root", button.gameObject);
		Placeholders.Set(button, "m_image", button.gameObject.AddComponent<Image>());
		Placeholders.Wire(button.gameObject.AddComponent<Button>().onClick, button, "TriggerPopup");
		Placeholders.Set(button, "m_locked", Placeholders.Child<RectTransform>(button.gameObject, "Locked").gameObject);
		GameObject popup = Placeholders.Child<RectTransform>(button.gameObject, "Popup").gameObject;
		popup.SetActive(false);
		Placeholders.Set(button, "m_popup", popup);
		Placeholders.Set(button, "m_popupText", Placeholders.Child<Text>(popup, "Text"));
		button.gameObject.SetActive(false);
		Placeholders.Set(render, "m_referenceAbilityButton", button);
		return render;
	}
}
