// The map scene: its package and the scene switcher that its buttons call.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MapSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		// The dance shop's scene loads beside the map (issue 16).
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = "DanceShopScene", m_priority = ScenePackage.PriorityType.RequiredByCurrent } };
		BuildShop(package.gameObject);
		Placeholders.Finish(scene);
	}

	// ---- The shop (issue 16): the shop screen with its gem pack, the purchase panels, the energy refill ----
	static void BuildShop(GameObject package)
	{
		GameObject shop = Placeholders.Child(package, "Shop");
		ShopScreenManager screen = shop.AddComponent<ShopScreenManager>();
		shop.AddComponent<ShopAccessor>();
		GameObject canvas = Placeholders.Child(shop, "ShopCanvas");
		canvas.SetActive(false);
		Placeholders.Set(screen, "m_shopObj", canvas);
		GameObject gems = Placeholders.Child(shop, "GemsBar");
		gems.AddComponent<Text>();
		gems.AddComponent<CashTextUpdater>();
		Placeholders.Set(screen, "m_gemsBarIcon", gems);

		ShopManager manager = Placeholders.Child<ShopManager>(shop, "ShopManager");
		GameObject gemPanel = Placeholders.Child(canvas, "GemShopPanel");
		Placeholders.Set(manager, "m_shopPanel", gemPanel);
		Placeholders.Set(manager, "m_bundlePanel", Placeholders.Child(canvas, "BundleShopPanel"));
		Placeholders.Set(manager, "m_offerPanel", Placeholders.Child(canvas, "OfferShopPanel"));
		Placeholders.Set(manager, "m_shopBundleManager", Placeholders.Child<ShopBundleManager>(shop, "ShopBundleManager"));
		Placeholders.Set(manager, "m_bundlePopupCloseButton", Placeholders.Child<Button>(canvas, "BundleCloseButton"));
		SpinnerManager spinner = Placeholders.Child<SpinnerManager>(shop, "SpinnerManager");
		GameObject spinnerCanvas = Placeholders.Child(spinner.gameObject, "SpinnerCanvas");
		spinnerCanvas.SetActive(false);
		Placeholders.Set(spinner, "m_spinnerCanvas", spinnerCanvas);
		Placeholders.Set(spinner, "m_spinnerImage", Placeholders.Child<Image>(spinnerCanvas, "Spinner"));
		Placeholders.Set(manager, "m_spinnerManager", spinner);
		// The gem pack's card; the default product list the shop uses when no schedule names a store source.
		GameObject pack = Placeholders.Child(gemPanel, "GemsPack1");
		Placeholders.Set(manager, "m_productUISetup", new BRIBERO.XDictionary<string, ShopManager.ProductUISetup> { { "gems_pack_1", new ShopManager.ProductUISetup { m_button = pack } } });
		Placeholders.Set(manager, "m_defaultProducts", new List<ShopManager.IapProduct>
		{
			new ShopManager.IapProduct { id = "gems_pack_1", buttonTag = "gems_pack_1", items = new List<ShopManager.IapItem> { new ShopManager.IapItem { quantity = 500 } } },
			new ShopManager.IapProduct { id = "dance_charleston", items = new List<ShopManager.IapItem> { new ShopManager.IapItem { quantity = 1, type = "MOVECARDCH1" } } }
		});
		ProductCard(pack);
		Placeholders.Child<OfferTriggerManager>(shop, "OfferTriggerManager");

		// The purchase panels: the object holding the three panels' data, and each panel with its helper.
		GameObject panels = Placeholders.Child(shop, "PurchasePanels");
		Panel<PanelDataBuyConfirmation>(panels, "BuyConfirmationPanel");
		PurchasePanelsHelper notEnough = Panel<PanelDataNotEnoughCurrency>(panels, "NotEnoughCurrencyPanel");
		GameObject buyGemsPanel = Placeholders.Child(notEnough.gameObject, "BuyGemsPanel");
		GameObject buyGems = Placeholders.Child(buyGemsPanel, "BuyGemsButton");
		ProductCard(buyGems);
		Placeholders.Set(notEnough, "m_buyGemsPanel", buyGemsPanel);
		Placeholders.Set(notEnough, "m_buyGemsButtons", new List<PurchasePanelsHelper.BuyGemsButton> { new PurchasePanelsHelper.BuyGemsButton { m_button = buyGems, m_productId = "gems_pack_1" } });
		Panel<PanelDataPurchaseFailed>(panels, "PurchaseFailedPanel");

		// The energy refill: its button checks the balance, both outcomes open the purchase panels, the purchase refills.
		BuyEnergyRenderer energy = Placeholders.Child<BuyEnergyRenderer>(package, "BuyEnergy");
		energy.energyCost = Placeholders.Child<Text>(energy.gameObject, "EnergyCost");
		FindPlayerProfile finder = energy.gameObject.AddComponent<FindPlayerProfile>();
		Placeholders.Wire(energy.m_EnoughCurrency, energy, "ConfirmPurchase", panels);
		Placeholders.Wire(energy.m_noEnoughCurrency, energy, "ConfirmPurchase", panels);
		Placeholders.Wire(energy.m_makePurchase, finder, "BuyNormalEnergy");

		BuildGacha(package, panels);
		BuildAdverts(package);
	}

	// The advert manager with its provider, placements and limits; the offer wall; the terms' flow that starts the adverts.
	static void BuildAdverts(GameObject package)
	{
		GameObject adverts = Placeholders.Child(package, "Adverts");
		TapDaqAdvertProvider provider = adverts.AddComponent<TapDaqAdvertProvider>();
		GalvodorAdvertManager manager = adverts.AddComponent<GalvodorAdvertManager>();
		Placeholders.Set(manager, "m_advertProvider", provider);
		Placeholders.Set(manager, "m_advertSettings", new List<AdvertConfig>
		{
			new AdvertConfig { GamePlacement = GalvodorAdvertManagerPlacement.Gacha.ToString(), ProviderPlacement = "gacha_video", Type = AdvertProvider.AdvertType.RewardVideo,
				OnStart = new UnityEngine.Events.UnityEvent(), OnFinished = new UnityEngine.Events.UnityEvent(), OnCanceled = new UnityEngine.Events.UnityEvent() }
		});
		Placeholders.Set(manager, "m_defaultLimitSettings", new AdvertLimitSettings
		{
			globalCounters = new List<AdvertTimeWindowCounter>(),
			adLimits = new List<AdvertLimit> { new AdvertLimit { placement = GalvodorAdvertManagerPlacement.Gacha.ToString(), counters = new List<string>(), actions = new List<AdvertLimitAction>() } }
		});
		Placeholders.Child<OfferWall>(package, "OfferWall");
		OfferWallRewardsManager offers = Placeholders.Child<OfferWallRewardsManager>(package, "OfferWallRewards");
		Placeholders.Set(offers, "m_offerWallButton", Placeholders.Child<Button>(offers.gameObject, "OfferWallButton"));
		GameObject offerPopup = Placeholders.Child(offers.gameObject, "OfferWallPopup");
		offerPopup.SetActive(false);
		Placeholders.Set(offers, "m_offerWallPopup", offerPopup);
		Placeholders.Child<GDPRFlow>(package, "GDPRFlow");
	}

	// The gacha: the free bag with its timer, the paid bag's button (through the purchase panels), the box and the reveal.
	static void BuildGacha(GameObject package, GameObject panels)
	{
		GameObject gacha = Placeholders.Child(package, "Gacha");
		GameObject pick = Placeholders.Child(gacha, "GachaPick");
		GachaTrigger free = Placeholders.Child<GachaTrigger>(pick, "FreeBag");
		free.m_gachaType = GachaType.Free;
		GachaTrigger premium = Placeholders.Child<GachaTrigger>(pick, "PremiumBag");
		premium.m_gachaType = GachaType.Premium1;
		Placeholders.Wire(premium.gameObject.AddComponent<Button>().onClick, premium, "ConfirmPurchase", panels);
		// (The play taps the paid bag's button and the free bag's trigger: the one button and the one trigger found first.)
		Button freeButton = Placeholders.Child<Button>(free.gameObject, "Button");
		Placeholders.Wire(freeButton.onClick, free, "Trigger");
		GachaTimer timer = free.gameObject.AddComponent<GachaTimer>();
		Placeholders.Set(timer, "m_freeGachaButton", freeButton);
		Placeholders.Set(timer, "m_timerText", Placeholders.Child<Text>(free.gameObject, "Timer"));
		// The advert bag: the watch-ad option shown only while an advert is ready, the advert's end opening the bag.
		GachaTrigger advertBag = Placeholders.Child<GachaTrigger>(pick, "AdvertBag");
		advertBag.m_gachaType = GachaType.Advert;
		GameObject watchAd = Placeholders.Child(advertBag.gameObject, "WatchAd");
		GalvodorAdvertManagerCaller caller = watchAd.AddComponent<GalvodorAdvertManagerCaller>();
		var finished = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(finished, advertBag, "Trigger");
		Placeholders.Set(caller, "m_onFinishAd", finished);
		AdvertRenderer renderer = advertBag.gameObject.AddComponent<AdvertRenderer>();
		renderer.adGamePlacement = GalvodorAdvertManagerPlacement.Gacha;
		Placeholders.Wire(renderer.RemoveAdvertOption, watchAd, "SetActive", false);
		Placeholders.Wire(renderer.ShowAdvertOption, watchAd, "SetActive", true);
		Placeholders.Set(timer, "m_advertRenderer", renderer);

		// The characters' customisation data that the reveal reads the prizes' recipes from: the amulets the bags hold.
		// It starts before the gacha, which reads it on its own start.
		CharacterCustomisationGlobal characters = Placeholders.Child<CharacterCustomisationGlobal>(package, "CharacterCustomisationGlobal");
		CharacterCustomisationData female = ScriptableObject.CreateInstance<CharacterCustomisationData>();
		var amulets = new List<AmuletDataOp.Item>();
		foreach (string id in new[] { "AMULET3", "AMULET4", "AMULET7", "AMULET9" })
			amulets.Add(new AmuletDataOp.Item { m_id = id, m_data = new AccessoryRecipe { m_name = id, m_thumbnail = "" } });
		female.m_amulets = new AmuletDataOp { m_items = amulets.ToArray() };
		Placeholders.Set(characters, "m_femaleCharCustomisation", Link(characters.gameObject, "Female", female));
		Placeholders.Set(characters, "m_maleCharCustomisation", Link(characters.gameObject, "Male", ScriptableObject.CreateInstance<CharacterCustomisationData>()));

		GalvodorApiGacha api = gacha.AddComponent<GalvodorApiGacha>();
		UIManager ui = Placeholders.Child<UIManager>(gacha, "UIManager");
		ui.m_gachaPickPanel = pick.AddComponent<Animator>();
		ui.m_gachaBG = Placeholders.Child(gacha, "GachaBackground");
		ui.m_gachaBG.AddComponent<Animator>();
		ui.m_gachaBG.SetActive(false);
		ui.m_openTheBox = Placeholders.Child(gacha, "OpenTheBox");
		ui.m_openTheBox.SetActive(false);
		ui.m_gachaBox = Placeholders.Child<Animator>(ui.m_openTheBox, "Box");
		ui.m_newGachabox = Present(ui.m_openTheBox, "Present");
		ui.m_newSmallGachabox = Present(ui.m_openTheBox, "SmallPresent");
		Placeholders.Set(api, "m_uiManager", ui);
		Placeholders.Set(api, "m_selectionCanvasGroup", pick.AddComponent<CanvasGroup>());
		PrizeIconLookup icons = Placeholders.Child<PrizeIconLookup>(gacha, "PrizeIcons");
		Placeholders.Set(icons, "m_bagIcons", new Dictionary<GachaType, Sprite>());
		Placeholders.Set(icons, "m_prizeIcons", new Dictionary<ItemType, Sprite>());
		Placeholders.Set(api, "m_priceIconLookup", icons);
		Placeholders.Set(api, "m_bagImage", Placeholders.Child<Image>(ui.m_openTheBox, "BagImage"));
		Placeholders.Set(api, "m_smallbagImage", Placeholders.Child<Image>(ui.m_openTheBox, "SmallBagImage"));
		Placeholders.Set(api, "m_newBagImage", ui.m_newGachabox);
		Placeholders.Set(api, "m_newSmallBagImage", ui.m_newSmallGachabox);

		// The reveal: reference icons and blobs per rarity and per item kind, the reward texts and panels.
		GameObject results = Placeholders.Child(ui.m_openTheBox, "Results");
		GachaRewardUIAdapter reveal = results.AddComponent<GachaRewardUIAdapter>();
		reveal.m_referenceDressIcons = new[] { new GachaRewardUIAdapter.DressRarityObject { m_object = Icon(results, "DressIcon") } };
		reveal.m_referenceDressBlobs = new[] { new GachaRewardUIAdapter.DressRarityObject { m_object = Icon(results, "DressBlob") } };
		var itemIcons = new GachaRewardUIAdapter.ItemObject[8];
		var itemBlobs = new GachaRewardUIAdapter.ItemObject[8];
		for (int i = 0; i < 8; i++)
		{
			itemIcons[i] = new GachaRewardUIAdapter.ItemObject { m_object = Icon(results, "ItemIcon" + i) };
			itemBlobs[i] = new GachaRewardUIAdapter.ItemObject { m_object = Icon(results, "ItemBlob" + i) };
		}
		reveal.m_referenceItemIcons = itemIcons;
		reveal.m_referenceItemBlobs = itemBlobs;
		GameObject popup = Placeholders.Child(results, "Popup");
		popup.SetActive(false);
		reveal.m_popupHandler = popup.AddComponent<PopupHandler>();
		reveal.m_cardsRemainingImage = Placeholders.Child<Image>(results, "CardsRemaining");
		reveal.m_cardsCounterText = Placeholders.Child<Text>(results, "CardsCounter");
		reveal.m_rewardImage = Placeholders.Child<Image>(results, "RewardImage");
		reveal.m_oldQuantityText = Placeholders.Child<Text>(results, "OldQuantity");
		reveal.m_addedQuantityText = Placeholders.Child<Text>(results, "AddedQuantity");
		reveal.m_totalQuantityText = Placeholders.Child<Text>(results, "TotalQuantity");
		reveal.m_hintFingerBox = Placeholders.Child(results, "HintFingerBox");
		reveal.m_hintFingerNext = Placeholders.Child(results, "HintFingerNext");
		reveal.m_nextButton = Placeholders.Child<Button>(results, "NextButton");
		reveal.m_quitButton = Placeholders.Child<Button>(results, "QuitButton");
		reveal.m_retryButton = Placeholders.Child<Button>(results, "RetryButton");
		reveal.m_dressCamera = Placeholders.Child<Camera>(results, "DressCamera");
		reveal.m_dressObject = Placeholders.Child(results, "Dress");
		reveal.m_dressInfoPanel = Placeholders.Child(results, "DressInfoPanel");
		reveal.m_danceCardPanel = Placeholders.Child(results, "DanceCardPanel");
		reveal.m_itemPanel = Placeholders.Child(results, "ItemPanel");
		GachaItemPanel item = reveal.m_itemPanel.AddComponent<GachaItemPanel>();
		item.m_itemImage = Placeholders.Child<Image>(reveal.m_itemPanel, "ItemImage");
		item.m_itemName = Placeholders.Child<Text>(reveal.m_itemPanel, "ItemName");
		Placeholders.Set(api, "m_gachaRewardAdapter", reveal);
		Placeholders.Set(api, "m_gachaItemPanel", item);

	}

	static CharacterCustomisationLink Link(GameObject parent, string name, CharacterCustomisationData data)
	{
		CharacterCustomisationLink link = Placeholders.Child<CharacterCustomisationLink>(parent, name);
		Placeholders.Set(link, "m_data", data);
		return link;
	}

	// A reference icon, hidden; the reveal copies it and plays its animator's triggers.
	static GameObject Icon(GameObject parent, string name)
	{
		GameObject icon = Placeholders.Child(parent, name);
		icon.AddComponent<Animator>();
		return icon;
	}

	static GachaPresentSwapper Present(GameObject parent, string name)
	{
		GachaPresentSwapper present = Placeholders.Child<GachaPresentSwapper>(parent, name);
		present.gameObject.AddComponent<Animator>();
		Placeholders.Set(present, "m_spriteRenderers", new[] { present.gameObject.AddComponent<SpriteRenderer>(), Placeholders.Child<SpriteRenderer>(present.gameObject, "Front"), Placeholders.Child<SpriteRenderer>(present.gameObject, "Lid") });
		return present;
	}

	static void ProductCard(GameObject card)
	{
		ShopProductAdapter adapter = card.AddComponent<ShopProductAdapter>();
		adapter.m_productButton = card.AddComponent<Button>();
		adapter.m_productText = Placeholders.Child<Text>(card, "Quantity");
		adapter.m_priceText = Placeholders.Child<Text>(card, "Price");
	}

	// A panel, hidden until the purchase helper opens it, and the data naming it on the panels' holder.
	static PurchasePanelsHelper Panel<T>(GameObject panels, string name) where T : PanelData
	{
		GameObject panel = Placeholders.Child(panels, name);
		panel.SetActive(false);
		PurchasePanelsHelper helper = panel.AddComponent<PurchasePanelsHelper>();
		GameObject text = Placeholders.Child(panel, "Text");
		text.AddComponent<Text>();
		text.AddComponent<I2.Loc.Localize>();
		Placeholders.Set(helper, "m_localiseTextId", text);
		// Its buy button starts the purchase, which closes the panel.
		var started = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(started, helper, "ClosePanel");
		Placeholders.Set(helper, "m_onPurchaseStarted", started);
		panels.AddComponent<T>().m_panelObject = panel;
		return helper;
	}
}
