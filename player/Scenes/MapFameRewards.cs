// The fame map's reward popup: its background and panel, one part per kind of reward (energy,
// gems, dress, dance, the new rank's icon) with their texts, and the close button that hides both; and
// the sign-in button's tap, which starts the fame map's login.
using UnityEngine;
using UnityEngine.UI;

public static class MapFameRewards
{
	public static void Add(FameMap fameMap, GameObject popup)
	{
		fameMap.m_rewardRankUpBG = Placeholders.Child(popup, "RewardBackground");
		GameObject rewards = fameMap.m_rewardRankUp = Placeholders.Child(popup, "RewardPopup");
		fameMap.m_rewardEnergy = Placeholders.Child(rewards, "Energy");
		fameMap.m_rewardEnergyText = Placeholders.Child<Text>(fameMap.m_rewardEnergy, "Value");
		fameMap.m_rewardHardCurrency = Placeholders.Child(rewards, "Gems");
		fameMap.m_rewardHardCurrencyText = Placeholders.Child<Text>(fameMap.m_rewardHardCurrency, "Value");
		fameMap.m_rewardDress = Placeholders.Child(rewards, "Dress");
		fameMap.m_rewardDressText = Placeholders.Child<Text>(fameMap.m_rewardDress, "Name");
		fameMap.m_rewardDance = Placeholders.Child(rewards, "Dance");
		fameMap.m_rewardDanceText = Placeholders.Child<Text>(fameMap.m_rewardDance, "Name");
		fameMap.m_rewardRank = Placeholders.Child(rewards, "Rank");
		fameMap.m_rewardRankIcon = Placeholders.Child<Image>(fameMap.m_rewardRank, "Icon");
		Button close = Placeholders.Child<Button>(rewards, "CloseButton");
		Placeholders.Wire(close.onClick, rewards, "SetActive", false);
		Placeholders.Wire(close.onClick, fameMap.m_rewardRankUpBG, "SetActive", false);
		rewards.SetActive(false);
		fameMap.m_rewardRankUpBG.SetActive(false);
		Placeholders.Wire(fameMap.m_facebookButton.GetComponent<Button>().onClick, fameMap, "LoginPressed");
	}
}
