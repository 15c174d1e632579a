// The dance shop's scene, loaded beside the map: the shop popup with its dance cards, the purchase
// panel (diamonds or the store), the purchase panels' data and the shop's settings asset; the map's
// OpenDanceShop event opens it, and its first opening runs its tutorial (player/Scenes/TutorialDanceShop.cs).
using System.Collections.Generic;
using UI.Sources;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class DanceShopSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		DanceShopManager manager = Placeholders.Child<DanceShopManager>(root, "DanceShopManager");
		GameObject popup = Placeholders.Child(root, "DanceShopPopup");
		Placeholders.Set(manager, "m_danceShopPopup", popup);
		Placeholders.Set(manager, "m_popupTitle", Placeholders.Child<Text>(popup, "Title"));
		GameObject heading = Placeholders.Child(popup, "Heading");
		DynamicLocalize headingLocalize = heading.AddComponent<DynamicLocalize>();
		headingLocalize.m_text = heading.AddComponent<Text>();
		headingLocalize.m_justI2Tags = false;
		Placeholders.Set(manager, "m_headingTextLocalize", headingLocalize);
		Placeholders.Set(manager, "m_headingTags", heading.AddComponent<I2Tags>());
		Placeholders.Set(manager, "m_headingTextTeletype", heading.AddComponent<TeleTypeText>());
		Placeholders.Set(manager, "m_uiCamera", Placeholders.Child<Camera>(root, "UICamera"));
		ScrollRect scroll = Placeholders.Child<ScrollRect>(popup, "Scroll");
		Placeholders.Set(manager, "m_scrollRect", scroll);
		Placeholders.Set(manager, "m_danceSelectContainer", Placeholders.Child(scroll.gameObject, "Dances").transform);
		Button close = Placeholders.Child<Button>(popup, "CloseButton");
		Placeholders.Wire(close.onClick, manager, "CloseDanceShop");
		Placeholders.Set(manager, "m_closeButton", close);
		GameObject dimmer = Placeholders.Child(popup, "Dimmer");
		dimmer.SetActive(false);
		Placeholders.Set(manager, "m_dimmer", dimmer);
		// An owned dance's info panel, with its close button.
		DanceInfoPanel infoPanel = InfoPanel(popup, "DanceInfoPanel");
		Button infoClose = Placeholders.Child<Button>(infoPanel.gameObject, "CloseButton");
		Placeholders.Wire(infoClose.onClick, infoPanel.gameObject, "SetActive", false);
		Placeholders.Wire(infoClose.onClick, dimmer, "SetActive", false);
		Placeholders.Set(manager, "m_danceInfoPanel", infoPanel);
		Placeholders.Set(manager, "m_danceSelectPrefab", DanceCard());
		Placeholders.Set(manager, "m_purchasePanel", PurchasePanel(popup, manager));
		GameEventRaiser raiser = Placeholders.Child<GameEventRaiser>(root, "EventRaiser");
		Placeholders.Set(manager, "m_eventRaiser", raiser);
		Placeholders.Set(manager, "m_danceShopFtue", TutorialDanceShop.Add(root, manager, raiser, infoClose));
		// The map's button opens the shop; so does a start in the shop's tutorial (DanceShopFtue's SetupForDanceFtue).
		var open = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(open, manager, "OpenDanceShop");
		root.AddComponent<GameEventListener>().m_eventsToListenFor = new[]
		{
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenDanceShop", m_actionsOnEvent = open },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "SetupForDanceFtue", m_actionsOnEvent = open },
		};
		// The dances' logos (blank), keyed by dance with Quickstep as the fallback; the moves' images and colours (none).
		DanceCardImages logos = Placeholders.Child<DanceCardImages>(root, "DanceCardImages");
		Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		logos.m_logoImages = new Dictionary<DanceScript.DanceType, Sprite> { { DanceScript.DanceType.Quickstep, blank }, { DanceScript.DanceType.Charleston, blank } };
		Placeholders.Set(manager, "m_referenceCardImages", logos);
		Placeholders.Set(manager, "m_danceMoveImages", Placeholders.Child<DanceMoveImages>(root, "DanceMoveImages"));
		DanceColourData colours = ScriptableObject.CreateInstance<DanceColourData>();
		colours.DanceColours = new List<DanceColourData.DanceColour>();
		Placeholders.Set(manager, "m_danceColourData", colours);
		// The settings asset: the dances the shop sells, each with its move card, dress and store product, the
		// Quickstep that every player has (the tutorial's dance, which the shop's tutorial points at), and the Jive
		// that the fame map gives (the server's fame rewards).
		DanceShopSettings settings = ScriptableObject.CreateInstance<DanceShopSettings>();
		settings.Elements = new List<DanceShopSettings.DanceSetting>
		{
			new DanceShopSettings.DanceSetting { DanceType = DanceScript.DanceType.Charleston, RewardCardId = "MOVECARDCH1", RewardDressId = "CLOTHES60", IapId = "dance_charleston" },
			new DanceShopSettings.DanceSetting { DanceType = DanceScript.DanceType.Quickstep, RewardCardId = "MOVECARDQS1" },
			new DanceShopSettings.DanceSetting { DanceType = DanceScript.DanceType.Jive, RewardCardId = "MOVECARDJV1", UnlockableOnFameMap = true }
		};
		Placeholders.Set(manager, "m_settings", settings);
		Placeholders.Finish(scene);
	}

	static DanceInfoPanel InfoPanel(GameObject parent, string name)
	{
		DanceInfoPanel info = Placeholders.Child<DanceInfoPanel>(parent, name);
		Placeholders.Set(info, "m_titleText", Placeholders.Child<Text>(info.gameObject, "Title"));
		// A card per move of a dance (its icon, name, name background, glow and lock icon), of its private card type.
		System.Type cardType = typeof(DanceInfoPanel).GetNestedType("DanceCardPanel", System.Reflection.BindingFlags.NonPublic);
		System.Array cards = System.Array.CreateInstance(cardType, DanceScript.GetMovesPoolForDance(DanceScript.DanceType.Quickstep).Count);
		for (int i = 0; i < cards.Length; i++)
		{
			GameObject move = Placeholders.Child(info.gameObject, "Move" + (i + 1));
			object card = System.Activator.CreateInstance(cardType);
			foreach (string image in new[] { "DanceIcon", "NameBackground", "OuterGlow", "LockIcon" })
				Placeholders.Set(card, image, Placeholders.Child<Image>(move, image));
			Placeholders.Set(card, "Name", Placeholders.Child<Text>(move, "Name"));
			cards.SetValue(card, i);
		}
		Placeholders.Set(info, "m_danceMoves", cards);
		Placeholders.Set(info, "m_unlockLevelText", Placeholders.Child<Text>(info.gameObject, "UnlockLevel"));
		Placeholders.Set(info, "m_unlockTag", info.gameObject.AddComponent<I2Tags>());
		return info;
	}

	// The dance card prefab: its panels and buttons; the shop copies it once per dance.
	static DanceShopSelect DanceCard()
	{
		GameObject card = Placeholders.Prefab("DanceShopSelect");
		DanceShopSelect select = card.AddComponent<DanceShopSelect>();
		foreach (string image in new[] { "m_outerGlow", "m_logo", "m_dress", "m_levelBackground", "m_panelBackground" })
			Placeholders.Set(select, image, Placeholders.Child<Image>(card, image.Substring(2)));
		Placeholders.Set(select, "m_animatingBackground", new Image[0]);
		Placeholders.Set(select, "m_unlockPanel", Placeholders.Child<Button>(card, "UnlockPanel"));
		// The locked panel holds the unlock button and the fame map's panel with its text.
		GameObject locked = Placeholders.Child(card, "lockedPanel");
		Placeholders.Set(select, "m_lockedPanel", locked);
		Placeholders.Set(select, "m_unlockButton", Placeholders.Child<Button>(locked, "UnlockButton"));
		GameObject fameMap = Placeholders.Child(locked, "unlockOnFameMapPanel");
		Placeholders.Set(select, "m_unlockOnFameMapPanel", fameMap);
		Placeholders.Set(select, "m_unlockText", Placeholders.Child<Text>(fameMap, "UnlockText"));
		// The parts that the card switches on when needed start hidden.
		card.transform.Find("outerGlow").gameObject.SetActive(false);
		foreach (string part in new[] { "m_particles", "m_newDanceSticker", "m_exclamation" })
		{
			GameObject go = Placeholders.Child(card, part.Substring(2));
			go.SetActive(false);
			Placeholders.Set(select, part, go);
		}
		Placeholders.Set(select, "m_leveltext", Placeholders.Child<Text>(card, "Level"));
		Placeholders.Set(select, "m_unlockI2Tags", card.AddComponent<I2Tags>());
		Placeholders.Set(select, "m_animation", card.AddComponent<Animation>());
		Placeholders.Set(select, "m_backgroundAnimator", card.AddComponent<Animator>());
		card.AddComponent<WwiseAudioEvent>();
		return select;
	}

	// The purchase panel: price in diamonds, the store's price, and the panel data of the purchase panels it opens.
	static DanceShopPurchasePanel PurchasePanel(GameObject parent, DanceShopManager manager)
	{
		GameObject go = Placeholders.Child(parent, "PurchasePanel");
		DanceShopPurchasePanel panel = go.AddComponent<DanceShopPurchasePanel>();
		Placeholders.Set(panel, "m_danceInfoDisplayer", InfoPanel(go, "DanceInfo"));
		Placeholders.Set(panel, "m_diamondPriceText", Placeholders.Child<TextWithIcon>(go, "DiamondPrice"));
		Placeholders.Set(panel, "m_buyWithDiamondsButton", Placeholders.Child<Button>(go, "BuyWithDiamonds"));
		Button store = Placeholders.Child<Button>(go, "BuyInStore");
		Placeholders.Set(panel, "m_iapButton", store);
		Placeholders.Set(panel, "m_danceShopManager", manager);
		Placeholders.Set(panel, "m_logo", Placeholders.Child<Image>(go, "Logo"));
		panel.m_productText = Placeholders.Child<Text>(store.gameObject, "Quantity");
		panel.m_priceText = Placeholders.Child<Text>(store.gameObject, "Price");
		panel.m_priceTextOld = Placeholders.Child<Text>(store.gameObject, "OldPrice");

		// The buy confirmation, not-enough-currency (with the gem pack) and failure panels, each with its helper (as the map's).
		PurchasePanelsHelper confirmation = MapSceneBuilder.Panel<PanelDataBuyConfirmation>(go, "BuyConfirmationPanel");
		MapSceneBuilder.Panel<PanelDataNotEnoughCurrency>(go, "NotEnoughCurrencyPanel");
		foreach (PurchasePanelsHelper helper in new[] { confirmation, MapSceneBuilder.Panel<PanelDataPurchaseFailed>(go, "PurchaseFailedPanel") })
			Placeholders.Set(helper, "m_buyGemsButtons", new List<PurchasePanelsHelper.BuyGemsButton>());
		return panel;
	}
}
