// The map scene: its package and the scene switcher that its buttons call.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MapSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		// The map's daily features (issue 15): built by MapFeatures below.
		MapFeatures(package.gameObject);
		Placeholders.Finish(scene);
	}

	// ---- The map's daily features: daily login and rewards ----
	static void MapFeatures(GameObject map)
	{
		GameObject topBar = Placeholders.Child(map, "TopBar");
		Placeholders.Child<Text>(topBar, "Gems").gameObject.AddComponent<CashTextUpdater>();
		ShopScreenManager shop = Placeholders.Child<ShopScreenManager>(map, "Shop");
		Placeholders.Set(shop, "m_shopObj", Placeholders.Child(shop.gameObject, "ShopScreen"));
		Placeholders.Set(shop, "m_gemsBarIcon", Placeholders.Child<Image>(topBar, "GemsIcon").gameObject);
		shop.transform.Find("ShopScreen").gameObject.SetActive(false);

		Placeholders.Child<DailyLoginManager>(map, "DailyLogin").m_pointers = Placeholders.Child(map, "Pointers");
		DailyRewards(map);
	}

	// The reward calendar: five day slots around today's, the collect and close buttons, and the map's button that opens it.
	static void DailyRewards(GameObject map)
	{
		DailyRewardsManager manager = Placeholders.Child<DailyRewardsManager>(map, "DailyRewards");
		GameObject button = Placeholders.Child(map, "DailyRewardsButton");
		GameObject popup = Placeholders.Child(manager.gameObject, "DailyRewardsPopup");
		popup.SetActive(false);
		Placeholders.Wire(button.AddComponent<Button>().onClick, popup, "SetActive", true);
		ScrollRect scroll = Placeholders.Child<ScrollRect>(popup, "Days");
		var days = new System.Collections.Generic.List<DailyReward>();
		for (int i = 0; i < 5; i++)
		{
			DailyReward day = Placeholders.Child<DailyReward>(scroll.gameObject, "Day" + i);
			Placeholders.Set(day, "m_valueText", Placeholders.Child<Text>(day.gameObject, "Value"));
			Placeholders.Set(day, "m_collected", Placeholders.Child(day.gameObject, "Collected"));
			Placeholders.Set(day, "m_tickAnim", Placeholders.Child<Animator>(day.gameObject, "Tick"));
			Placeholders.Set(day, "m_current", Placeholders.Child(day.gameObject, "Today"));
			day.transform.Find("Collected").gameObject.SetActive(false);
			day.transform.Find("Today").gameObject.SetActive(false);
			days.Add(day);
		}
		GameObject collect = Placeholders.Child(popup, "CollectButton");
		Placeholders.Wire(collect.AddComponent<Button>().onClick, manager, "CollectReward");
		GameObject close = Placeholders.Child(popup, "CloseButton");
		Placeholders.Wire(close.AddComponent<Button>().onClick, popup, "SetActive", false);
		Placeholders.Set(manager, "m_dailyRewards", days);
		Placeholders.Set(manager, "m_dailyRewardsButton", button);
		Placeholders.Set(manager, "m_dailyRewardsPopup", popup);
		Placeholders.Set(manager, "m_gameEventRaiser", popup.AddComponent<GameEventRaiser>());
		Placeholders.Set(manager, "m_collectButton", collect);
		Placeholders.Set(manager, "m_closeButton", close);
		Placeholders.Set(manager, "m_scrollRect", scroll);
	}
}
