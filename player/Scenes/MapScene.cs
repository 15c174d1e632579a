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
			new ShopManager.IapProduct { id = "gems_pack_1", buttonTag = "gems_pack_1", items = new List<ShopManager.IapItem> { new ShopManager.IapItem { quantity = 500 } } }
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
		panels.AddComponent<T>().m_panelObject = panel;
		return helper;
	}
}
