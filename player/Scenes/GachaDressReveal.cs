// The gacha reveal's dress, for the map's and the leaderboards' gacha: the mannequin that wears a won
// dress (its customisation with blank renderers and its animator, never dressed from the profile) and the dress
// panel (GachaDressPanel): the dress's name, the copies won, its dance's logo, the level bar and the wardrobe's
// fan bonus icon (blank sprites).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GachaDressReveal
{
	public static void Add(GachaRewardUIAdapter reveal)
	{
		CharacterCustomisation mannequin = WardrobeSceneBuilder.Customisation(reveal.m_dressObject);
		mannequin.m_initialiseOnStart = false;
		reveal.m_dressCustom = mannequin;

		GameObject info = reveal.m_dressInfoPanel;
		GachaDressPanel panel = info.AddComponent<GachaDressPanel>();
		panel.m_dressNameText = Placeholders.Child<Text>(info, "DressName");
		panel.m_dressAmountText = Placeholders.Child<Text>(info, "DressAmount");
		panel.m_dressAmountTextBG = Placeholders.Child(info, "DressAmountBG");
		panel.m_levelText = Placeholders.Child<Text>(info, "Level");
		panel.m_substatText = Placeholders.Child<Text>(info, "Substat");
		panel.m_substatMeter = Placeholders.Child<Image>(info, "SubstatMeter");
		panel.m_danceLogo = Placeholders.Child<Image>(info, "DanceLogo");
		panel.m_danceImages = info.AddComponent<DanceCardImages>();
		panel.m_danceImages.m_logoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		panel.m_newDress = Placeholders.Child(info, "NewDress");
		panel.m_upgradeDress = Placeholders.Child(info, "UpgradeDress");
		panel.m_fillBarObjects = new[] { panel.m_substatMeter.gameObject };
		panel.m_dressBoosterObjects = new GameObject[0];
		panel.m_boosterIcons = new List<BoosterIcon>();
		panel.m_crossWardrobeBoosterIcon = Booster(info, "CrossWardrobeBooster");
		panel.m_dressBonusIcons = new Dictionary<CostumeBonusType, Sprite> { [CostumeBonusType.CrossWardrobeFansTotal] = Placeholders.Sprite() };
		panel.m_specialBombIcons = new List<Sprite>();
		panel.m_rarityEffectObjects = new BRIBERO.XDictionary<ItemRarity, GameObject[]>();
	}

	// A bonus icon: its image, value and added texts, "new" label and the animator of its level-up.
	static BoosterIcon Booster(GameObject parent, string name)
	{
		BoosterIcon icon = Placeholders.Child<BoosterIcon>(parent, name);
		Placeholders.Set(icon, "m_boosterImage", Placeholders.Child<Image>(icon.gameObject, "Image"));
		Placeholders.Set(icon, "m_boosterText", Placeholders.Child<Text>(icon.gameObject, "Value"));
		Placeholders.Set(icon, "m_boosterAddedText", Placeholders.Child<Text>(icon.gameObject, "Added"));
		Placeholders.Set(icon, "m_newLabel", Placeholders.Child(icon.gameObject, "New"));
		Placeholders.Set(icon, "m_addedTextAnimator", icon.gameObject.AddComponent<Animator>());
		return icon;
	}
}
