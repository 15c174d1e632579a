// The shop's scene, a permanent scene that the splash scene loads, as the map's
// daily rewards read its gems bar on Start and the wardrobe's purchases open it: the shop screen
// with its gems bar, the gem shop's pack, the bundle and offer panels, the spinner, the offer
// triggers, and the ShopManager that the purchase panels set to the gem shop when gems are short.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GemShop
{
	public const string Scene = "ShopScene";

	public static readonly ScenePackage.CacheScene Permanent = new ScenePackage.CacheScene { m_identifier = Scene, m_priority = ScenePackage.PriorityType.Permanent };

	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject shop = Placeholders.Child(package.gameObject, "Shop");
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
		Placeholders.Set(manager, "m_offerPanel", ShopOffers.Panel(canvas));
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
		Placeholders.Finish(scene);
	}

	internal static void ProductCard(GameObject card)
	{
		ShopProductAdapter adapter = card.AddComponent<ShopProductAdapter>();
		adapter.m_productButton = card.AddComponent<Button>();
		adapter.m_productText = Placeholders.Child<Text>(card, "Quantity");
		adapter.m_priceText = Placeholders.Child<Text>(card, "Price");
	}
}
