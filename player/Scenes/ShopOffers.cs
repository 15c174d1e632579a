// The map's triggered offers: the shop's offer panel with its countdown and item icons,
// the map's offer button with the shortest offer's countdown, the dance unlock rewards that trigger
// an offer, and the gacha's close that checks them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ShopOffers
{
	/// <summary>The shop canvas's offer panel (hidden until the shop opens on it): the offer shown soonest-expiring first.</summary>
	public static GameObject Panel(GameObject canvas)
	{
		GameObject go = Placeholders.Child(canvas, "OfferShopPanel");
		go.SetActive(false);
		OfferPanel panel = go.AddComponent<OfferPanel>();
		OfferSettings settings = ScriptableObject.CreateInstance<OfferSettings>();
		settings.m_offerSettings = new List<OfferSettings.OfferSetting> { new OfferSettings.OfferSetting { m_offerId = "offer_charleston", m_title = "OFFER_CHARLESTON", m_backgroundColor = Color.white } };
		Placeholders.Set(panel, "m_offerSettings", settings);
		DailyOfferCountdown countdown = Placeholders.Child<DailyOfferCountdown>(go, "Countdown");
		countdown.gameObject.AddComponent<I2Tags>();
		countdown.m_text = countdown.gameObject.AddComponent<Text>();
		Placeholders.Set(panel, "m_countdown", countdown);
		Placeholders.Set(panel, "m_intItemCountBreakPoint", 3);
		Placeholders.Set(panel, "m_maxItemsForPlusImage", 2);
		Placeholders.Set(panel, "m_backgroundImage", Placeholders.Child<Image>(go, "Background"));
		foreach (string child in new[] { "m_defaultOfferGirl", "m_diamondsOfferGirl", "m_plus", "m_firstRow", "m_secondRow", "m_discountSticker" })
			Placeholders.Set(panel, child, Placeholders.Child(go, char.ToUpper(child[2]) + child.Substring(3)));
		Placeholders.Set(panel, "m_diamondsOfferText", Placeholders.Child<Text>(go.transform.Find("DiamondsOfferGirl").gameObject, "Diamonds"));
		Placeholders.Set(panel, "m_title", Placeholders.Child<Text>(go, "Title"));
		Placeholders.Set(panel, "m_buyOffer", Placeholders.Child<Button>(go, "BuyButton"));
		Placeholders.Set(panel, "m_nextOfferButton", Placeholders.Child<Button>(go, "NextButton"));
		Placeholders.Set(panel, "m_previousOfferButton", Placeholders.Child<Button>(go, "PreviousButton"));
		panel.m_productText = Placeholders.Child<Text>(go, "Quantity");
		panel.m_priceText = Placeholders.Child<Text>(go, "Price");
		panel.m_priceTextOld = Placeholders.Child<Text>(go, "OldPrice");

		// The item icon prefab: a gacha's box, logo and count (blank thumbnails).
		GameObject icon = Placeholders.Prefab("OfferItemIcon");
		OfferItemIcon item = icon.AddComponent<OfferItemIcon>();
		icon.AddComponent<LayoutElement>();
		Placeholders.Set(item, "m_uiScaler", icon.AddComponent<UIScaler>());
		Placeholders.Set(item, "m_gachaBoxImage", Placeholders.Child<Image>(icon, "GachaBox"));
		Placeholders.Set(item, "m_gachaLogo", Placeholders.Child<Image>(icon, "GachaLogo"));
		Placeholders.Set(item, "m_multiplierText", Placeholders.Child<Text>(icon, "Multiplier"));
		Placeholders.Set(item, "m_itemArea", Placeholders.Child(icon, "ItemArea"));
		GachaThumbnails thumbnails = ScriptableObject.CreateInstance<GachaThumbnails>();
		thumbnails.m_gachaThumbnails = new List<GachaThumbnails.GachaThumbnail> { new GachaThumbnails.GachaThumbnail { m_gachaId = "Premium1", m_gachaBox = Placeholders.Sprite("Box"), m_gachaLogo = Placeholders.Sprite("Logo") } };
		Placeholders.Set(item, "m_thumbnails", thumbnails);
		Placeholders.Set(panel, "m_offerItemPrefab", icon);
		return go;
	}

	/// <summary>
	/// The map's offer button (opens the shop on the offer panel; hidden while no offer runs), the
	/// dance unlock rewards (checked on the map's transition in and when a gacha bag closes), and the
	/// gacha pick's return, reached by the reveal's quit or retry button (back to the bags), which raises the bag's close.
	/// </summary>
	public static void AddToMap(GameObject package, UIManager gachaUI, GachaRewardUIAdapter reveal)
	{
		GameObject button = Placeholders.Child(package, "OfferButton");
		ShopAccessor accessor = button.AddComponent<ShopAccessor>();
		Placeholders.Wire(button.AddComponent<Button>().onClick, accessor, "OpenOfferWindow");
		Placeholders.Set(button.AddComponent<ShortestDailyOfferCountdown>(), "m_timerText", Placeholders.Child<Text>(button, "Timer"));

		InventoryRewards rewards = Placeholders.Child<InventoryRewards>(package, "InventoryRewards");
		var unlocked = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(unlocked, rewards, "PlayerNotified", "Charleston");
		Placeholders.Set(rewards, "m_rewards", new[] { new InventoryRewards.InventoryReward { m_identifier = "Charleston", m_inventoryItem = "MOVECARDCH1", m_actionOnAcquiring = unlocked } });

		GameEventRaiser raiser = gachaUI.gameObject.AddComponent<GameEventRaiser>();
		var pickOpen = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(pickOpen, raiser, "RaiseEvent", "CloseGachaBag");
		Placeholders.Set(gachaUI, "m_eventOnPickOpen", pickOpen);
		Placeholders.Wire(reveal.m_quitButton.onClick, gachaUI, "ShowGachaPick");
		Placeholders.Wire(reveal.m_retryButton.onClick, gachaUI, "ShowGachaPick");
	}
}
