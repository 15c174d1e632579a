// The wardrobe scene: the player and her partner (CharacterCustomisation with blank renderers and the
// accessory joints), the wardrobe's item lists, purchases (with the panels that closing with unowned
// items worn opens), pro dancer panel and quit script, the thumbnail generator, and the scene
// switcher. Entering the scene lists the clothes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BRIBERO;

/// <summary>
/// Build assembles the scene and Finish closes it; Character, Customisation, ItemPrefab, Thumbnails
/// and PurchasePanels are public, while Setup, TryOnPanels, ProPanel and InfoCanvas stay private to
/// this builder.
/// </summary>
public static class WardrobeSceneBuilder
{
	/// <summary>
	/// The order matters: the couple must exist before the wardrobe, pro panel, UI manager and quit
	/// script receive its customisations and animators, and Placeholders.Finish runs last, after
	/// every component is wired.
	/// </summary>
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		SwitchManagedScene switcher = Placeholders.Child<SwitchManagedScene>(root, "SceneSwitcher");

		GameObject couple = Placeholders.Child(root, "Couple");
		// Character sets m_isPlayer to !male, so the female dancer is the player and the male one
		// is her partner.
		CharacterCustomisation female = Character(couple, "Female", false);
		CharacterCustomisation male = Character(couple, "Male", true);
		// Only the player's customisation is flagged to fill itself from the player's chosen
		// recipe; the partner keeps the flag's default.
		female.m_populateWithPlayerChosenRecipe = true;

		GameObject ui = Placeholders.Child(root, "WardrobeUI");
		ui.AddComponent<Canvas>();
		WardrobeContentPopulator wardrobe = Placeholders.Child<WardrobeContentPopulator>(ui, "Wardrobe");
		WardrobePurchases purchases = Placeholders.Child<WardrobePurchases>(ui, "Purchases");
		WardrobeProDancerPopulator pros = ProPanel(ui, female, male, purchases);
		// The checker starts inactive with an IncrementIfActive on it; the same object goes to
		// TutorialFirstSteps.Wardrobe and to the wardrobe's m_ftueChecker, so both act on one
		// instance.
		GameObject ftueChecker = Placeholders.Child(ui, "FtueChecker");
		ftueChecker.AddComponent<IncrementIfActive>();
		ftueChecker.SetActive(false);
		TutorialFirstSteps.Wardrobe(root, ftueChecker);
		// Purchases and the wardrobe (below) hold the same pro dancer populator, so both reach one
		// panel.
		Placeholders.Set(purchases, "m_wardrobeProDancerPopulator", pros);

		Placeholders.Set(wardrobe, "m_femaleCharCustomisation", female);
		Placeholders.Set(wardrobe, "m_maleCharCustomisation", male);
		Placeholders.Set(wardrobe, "m_femaleCharAnimator", female.GetComponent<Animator>());
		Placeholders.Set(wardrobe, "m_maleCharAnimator", male.GetComponent<Animator>());
		Placeholders.Set(wardrobe, "m_thumbnailGenerator", Thumbnails(root));
		Placeholders.Set(wardrobe, "m_ftueChecker", ftueChecker);
		Placeholders.Set(wardrobe, "m_wardrobePurchases", purchases);
		Placeholders.Set(wardrobe, "m_wardrobeProDancerPopulator", pros);
		// There is one setup per listed part, ten in all; a part missing from the list gets no
		// panel and no dictionary entry.
		var setups = new XDictionary<CharacterCustomisation.Part, WardrobeContentPopulator.WardrobeSetup>();
		foreach (CharacterCustomisation.Part part in new[] { CharacterCustomisation.Part.Clothing, CharacterCustomisation.Part.Shoes, CharacterCustomisation.Part.Hair,
			CharacterCustomisation.Part.HairClr, CharacterCustomisation.Part.Head, CharacterCustomisation.Part.SkinClr, CharacterCustomisation.Part.EyeClr,
			CharacterCustomisation.Part.Makeup, CharacterCustomisation.Part.Amulet, CharacterCustomisation.Part.Accessory })
			setups[part] = Setup(wardrobe.gameObject, part);
		// Each setup's panel is built under the wardrobe object and named after its part, for
		// example "ShoesPanel".
		Placeholders.Set(wardrobe, "m_wardrobeSetups", setups);

		// The dress labels the wardrobe's UI manager localises, and the quit script that saves the
		// outfit and then leaves for the map.
		WardrobeUIManager uiManager = wardrobe.gameObject.AddComponent<WardrobeUIManager>();
		// The I2Tags component is added to the wardrobe object here and handed to purchases; the
		// UI manager sits on that same object.
		TryOnPanels(ui, purchases, wardrobe.gameObject.AddComponent<I2Tags>());
		wardrobe.gameObject.AddComponent<DressStringPopulator>();
		// The icon lists and dictionaries start empty rather than null, and the three texts hang
		// directly under the UI root.
		var labels = new DressStringPopulator.DressLabels
		{
			dressName = Placeholders.Child<Text>(ui, "DressName"), dressBonus = Placeholders.Child<Text>(ui, "DressBonus"), dressRarity = Placeholders.Child<Text>(ui, "DressRarity"),
			m_boosterIcons = new List<GameObject>(), m_dressBonusIcons = new Dictionary<CostumeBonusType, Sprite>(), m_specialBombIcons = new List<Sprite>(),
			m_dressRarityIcons = new Dictionary<ItemRarity, DressStringPopulator.DressRarityPanel>(),
		};
		// The UI manager localises labels against the player's customisation only, not the
		// partner's.
		Placeholders.Set(uiManager, "m_dressLabels", labels);
		Placeholders.Set(uiManager, "m_charCustomisation", female);
		WardrobeQuitScript quit = Placeholders.Child<WardrobeQuitScript>(wardrobe.gameObject, "Quit");
		Placeholders.Set(quit, "m_femaleCharCustomisation", female);
		Placeholders.Set(quit, "m_maleCharCustomisation", male);
		// Whatever saves the costume then raises this event, which switches to MapScene; nothing
		// else is wired to it.
		var afterSave = new UnityEvent();
		Placeholders.Wire(afterSave, switcher, "SwitchTo", "MapScene");
		Placeholders.Set(quit, "m_eventsAfterCostumeSave", afterSave);

		WardrobeDressHint.Add(wardrobe);
		// Entering the scene raises the package's transition-in event, and its only call is the
		// wardrobe's Initialise, which lists the clothes.
		var transitionIn = new UnityEvent();
		Placeholders.Wire(transitionIn, wardrobe, "Initialise");
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		// The selfie is built after the wardrobe UI exists, under both the scene root and that UI.
		WardrobeSelfieBuilder.Build(root, ui);
		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The purchase panels that closing with unowned items worn opens (WardrobePurchases.KeepConfirmDialog), as
	/// the map's, and the tags that name the items' kinds in them: keep and pay (the buy confirmation's purchase),
	/// or take them off (ReturnItemsButton, shown on closing, in the buy confirmation and the not-enough panel).
	/// </summary>
	static void TryOnPanels(GameObject ui, WardrobePurchases purchases, I2Tags tags)
	{
		// The three panels come from MapSceneBuilder.Panel and share one "PurchasePanels" holder,
		// which later goes to purchases as its panel data.
		GameObject panels = Placeholders.Child(ui, "PurchasePanels");
		foreach (PurchasePanelsHelper helper in new[] { MapSceneBuilder.Panel<PanelDataBuyConfirmation>(panels, "BuyConfirmationPanel"),
			MapSceneBuilder.Panel<PanelDataNotEnoughCurrency>(panels, "NotEnoughCurrencyPanel"), MapSceneBuilder.Panel<PanelDataPurchaseFailed>(panels, "PurchaseFailedPanel") })
		{
			// The skip relies on the helper's object carrying the name passed to Panel; only the
			// buy confirmation and not-enough panels get a take-off button.
			if (helper.name == "PurchaseFailedPanel")
				continue;
			Button takeOff = Placeholders.Child<Button>(helper.gameObject, "ReturnItemsButton");
			// Listeners are wired in order, so a tap first returns the worn items and then closes
			// the panel.
			Placeholders.Wire(takeOff.onClick, helper, "ReturnItems");
			Placeholders.Wire(takeOff.onClick, helper, "ClosePanel");
			Placeholders.Set(helper, "m_returnItemsButton", takeOff.gameObject);
		}
		Placeholders.Set(purchases, "m_purchasePanelsData", panels);
		purchases.m_I2Tags = tags;
	}

	/// <summary>A dancer: the animator, the customisation with its blank part renderers, and the accessory joints.</summary>
	public static CharacterCustomisation Character(GameObject parent, string name, bool male)
	{
		// Each dancer gets its own child object holding the animator, the customisation and, after
		// them, the accessory joints.
		GameObject go = Placeholders.Child(parent, name);
		CharacterCustomisation c = Customisation(go);
		Placeholders.Set(c, "m_isMale", male);
		Placeholders.Set(c, "m_isPlayer", !male);
		CharacterObjects.Joints(go);
		return c;
	}

	/// <summary>The animator and the customisation with its blank part renderers (a dancer's, or the gacha reveal's mannequin).</summary>
	public static CharacterCustomisation Customisation(GameObject go)
	{
		// The Animator sits on the same object as the customisation, which is why the builders can
		// fetch it later with GetComponent<Animator>.
		go.AddComponent<Animator>();
		CharacterCustomisation c = go.AddComponent<CharacterCustomisation>();
		// Seven blank renderers are added as children named after their slot: Hair, Head, Body,
		// Top, Bottom, Shoes, Amulet.
		c.m_hairRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Hair");
		c.m_headRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Head");
		c.m_bodyRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Body");
		c.m_topRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Top");
		c.m_bottomRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Bottom");
		c.m_shoesRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Shoes");
		c.m_amuletRenderer = Placeholders.Child<SkinnedMeshRenderer>(go, "Amulet");
		return c;
	}

	/// <summary>One part's panel: its filter buttons, the list and the item prefab.</summary>
	static WardrobeContentPopulator.WardrobeSetup Setup(GameObject parent, CharacterCustomisation.Part part)
	{
		GameObject panel = Placeholders.Child(parent, part + "Panel");
		// Every part panel starts hidden.
		panel.SetActive(false);
		ScrollRect list = Placeholders.Child<ScrollRect>(panel, "List");
		// Accessory gets three filter buttons, Makeup two and every other part one; Makeup, for
		// example, yields Filter0 and Filter1.
		var buttons = new Button[part == CharacterCustomisation.Part.Accessory ? 3 : part == CharacterCustomisation.Part.Makeup ? 2 : 1];
		for (int i = 0; i < buttons.Length; i++)
			buttons[i] = Placeholders.Child<Button>(panel, "Filter" + i);
		return new WardrobeContentPopulator.WardrobeSetup
		{
			m_overallPanel = panel, m_activationButton = buttons, m_scrollRect = list, m_itemPrefab = ItemPrefab(part + "Item"),
			m_sortBy = new WardrobeSorter.WardrobeSortBy[0],
		};
	}

	/// <summary>The list item prefab: its button, panels and texts, as ThumbnailItem reads them.</summary>
	public static GameObject ItemPrefab(string name)
	{
		GameObject prefab = Placeholders.Prefab(name);
		prefab.AddComponent<CanvasRenderer>();
		ThumbnailItem item = prefab.AddComponent<ThumbnailItem>();
		Placeholders.Set(item, "m_button", prefab.AddComponent<Button>());
		// Each child is named after its field minus the two-character "m_" prefix, so
		// "m_gotItemPanel" becomes "gotItemPanel".
		foreach (string panel in new[] { "m_gotItemPanel", "m_notGotItemPanel", "m_equippedItemPanel", "m_buyTitle", "m_costRoot", "m_freeRoot", "m_exclusiveRoot" })
			Placeholders.Set(item, panel, Placeholders.Child(prefab, panel.Substring(2)));
		// This lookup and the "buyTitle" one below depend on that stripped naming; renaming a
		// field in the list makes Find return null and the call throw.
		item.transform.Find("exclusiveRoot").gameObject.SetActive(false);
		GameObject buy = Placeholders.Child(prefab, "BuyButton");
		buy.AddComponent<Button>();
		Placeholders.Set(item, "m_buyButton", buy);
		Placeholders.Set(item, "m_buyCost", Placeholders.Child<Text>(buy, "Cost"));
		Placeholders.Set(item, "m_nameText", Placeholders.Child<Text>(prefab, "Name"));
		Placeholders.Set(item, "m_buyTitleText", Placeholders.Child<Text>(prefab.transform.Find("buyTitle").gameObject, "Title"));
		Placeholders.Set(item, "m_defaultImage", Placeholders.Child<Image>(prefab, "DefaultImage"));
		Placeholders.Set(item, "m_itemImage", Placeholders.Child<RawImage>(prefab, "ItemImage"));
		return prefab;
	}

	/// <summary>The thumbnail generator and the one setup it clones: a camera and a mannequin that is never initialised on start.</summary>
	public static ThumbnailGenerator Thumbnails(GameObject parent)
	{
		// The generator gets exactly one setup, a child holding only the camera, and m_setupsCount
		// matches it at 1.
		ThumbnailGenerator generator = Placeholders.Child<ThumbnailGenerator>(parent, "ThumbnailGenerator");
		GameObject setup = Placeholders.Child(generator.gameObject, "ThumbnailSetup");
		ThumbnailSetupAdapter adapter = setup.AddComponent<ThumbnailSetupAdapter>();
		adapter.m_camera = Placeholders.Child<Camera>(setup, "ThumbnailCamera");
		Placeholders.Set(generator, "m_thumbnailSetup", setup);
		Placeholders.Set(generator, "m_setupsCount", 1);
		return generator;
	}

	/// <summary>The pro dancer panel: its list, item prefab, info canvas and buttons.</summary>
	static WardrobeProDancerPopulator ProPanel(GameObject ui, CharacterCustomisation female, CharacterCustomisation male, WardrobePurchases purchases)
	{
		WardrobeProDancerPopulator pros = Placeholders.Child<WardrobeProDancerPopulator>(ui, "ProDancers");
		GameObject panel = Placeholders.Child(pros.gameObject, "ProPanel");
		Placeholders.Set(pros, "m_overallPanel", panel);
		Placeholders.Set(pros, "m_scrollRect", Placeholders.Child<ScrollRect>(panel, "List"));
		// The pro item reuses the wardrobe item prefab and adds a second buy button plus a
		// ProSelectionItem with its upgrade button and cost text.
		GameObject prefab = ItemPrefab("ProItem");
		GameObject secondBuy = Placeholders.Child(prefab, "SecondBuyButton");
		secondBuy.AddComponent<Button>();
		Placeholders.Set(prefab.GetComponent<ThumbnailItem>(), "m_secondBuyButton", secondBuy);
		ProSelectionItem selection = prefab.AddComponent<ProSelectionItem>();
		selection.m_upgradeButton = Placeholders.Child<Button>(prefab, "UpgradeButton");
		selection.m_upgradeCost = Placeholders.Child<Text>(selection.m_upgradeButton.gameObject, "Cost");
		Placeholders.Set(pros, "m_itemPrefab", prefab);
		Placeholders.Set(pros, "m_maleAnim", male.GetComponent<Animator>());
		Placeholders.Set(pros, "m_femaleAnim", female.GetComponent<Animator>());
		Placeholders.Set(pros, "m_maleCharCustomisation", male);
		Placeholders.Set(pros, "m_femaleCharCustomisation", female);
		Placeholders.Set(pros, "m_headerNameText", Placeholders.Child<Text>(panel, "ProName"));
		// The canvas group goes on the shared WardrobeUI object itself, not on the pro panel.
		Placeholders.Set(pros, "m_wholeCanvasGroup", ui.AddComponent<CanvasGroup>());
		Placeholders.Set(pros, "m_ftueButton", Placeholders.Child(panel, "FtueButton"));
		Placeholders.Set(pros, "m_actualButton", Placeholders.Child(panel, "ProButton"));
		Placeholders.Set(pros, "m_wardrobePurchases", purchases);
		// The info canvas and the panel each get their own ability panel, so the pro's ability is
		// rendered in two places.
		Placeholders.Set(pros, "m_infoCanvas", InfoCanvas(pros.gameObject));
		Placeholders.Set(pros, "m_abilityRender", ProDancerAbilityPanel.Add(panel));
		return pros;
	}

	/// <summary>A pro's info panel: the text, the free and paid buttons with the cost, and the purchase panels.</summary>
	static ProDancerInfoCanvas InfoCanvas(GameObject parent)
	{
		ProDancerInfoCanvas info = Placeholders.Child<ProDancerInfoCanvas>(parent, "ProInfo");
		// The root holds the whole info UI and starts inactive.
		GameObject root = Placeholders.Child(info.gameObject, "Root");
		root.SetActive(false);
		GameObject ui = Placeholders.Child(root, "UI");
		Placeholders.Set(info, "m_rootObject", root);
		Placeholders.Set(info, "m_uiObject", ui);
		Placeholders.Set(info, "m_canvasGroup", root.AddComponent<CanvasGroup>());
		Placeholders.Set(info, "m_proInfoText", Placeholders.Child<Text>(ui, "Info"));
		GameObject free = Placeholders.Child(ui, "Free"), paid = Placeholders.Child(ui, "Paid");
		Placeholders.Set(info, "m_freeObject", free);
		Placeholders.Set(info, "m_paidObject", paid);
		Placeholders.Set(info, "m_freeButton", Placeholders.Child<Button>(free, "FreeButton"));
		Placeholders.Set(info, "m_paidButton", Placeholders.Child<Button>(paid, "PaidButton"));
		Placeholders.Set(info, "m_paidCostText", Placeholders.Child<Text>(paid, "Cost"));
		// The info canvas's purchase panels are built under the parent, the pro dancer populator,
		// not under the info canvas.
		Placeholders.Set(info, "m_panelDataObject", PurchasePanels(parent));
		Placeholders.Set(info, "m_abilityRender", ProDancerAbilityPanel.Add(ui));
		return info;
	}

	/// <summary>
	/// The purchase panels that PurchasePanelsHelper opens (buy confirmation, not enough gems with
	/// the gem pack, purchase failed), hidden, and the object holding their panel data.
	/// </summary>
	public static GameObject PurchasePanels(GameObject parent)
	{
		GameObject holder = Placeholders.Child(parent, "PurchasePanels");
		// The order is fixed: buy confirmation, not enough currency, purchase failed.
		foreach (string name in new[] { "BuyConfirmation", "NotEnoughCurrency", "PurchaseFailed" })
		{
			GameObject panel = Placeholders.Child(holder, name + "Panel");
			// The confirm button runs MakePurchase and the close button runs ClosePanel, both on
			// the panel's own helper.
			PurchasePanelsHelper helper = panel.AddComponent<PurchasePanelsHelper>();
			GameObject confirm = Placeholders.Child(panel, "ConfirmButton");
			Placeholders.Wire(confirm.AddComponent<Button>().onClick, helper, "MakePurchase");
			Placeholders.Wire(Placeholders.Child<Button>(panel, "CloseButton").onClick, helper, "ClosePanel");
			panel.SetActive(false);
			// The data components are added to the holder, not the panel, one of each type, and
			// each points back to its panel through m_panelObject.
			PanelData data = name == "BuyConfirmation" ? holder.AddComponent<PanelDataBuyConfirmation>()
				: name == "NotEnoughCurrency" ? (PanelData)holder.AddComponent<PanelDataNotEnoughCurrency>() : holder.AddComponent<PanelDataPurchaseFailed>();
			data.m_panelObject = panel;
			Placeholders.PurchasePanelText(helper, data);
			// Only the not-enough panel gets the gem pack.
			if (name == "NotEnoughCurrency")
				MapSceneBuilder.GemPack(helper);
			// The "Text" child is not created in this method; it must already be under the panel
			// when this lookup runs, after PurchasePanelText.
			Placeholders.Set(helper, "m_visibleItems", new List<GameObject> { confirm, panel.transform.Find("CloseButton").gameObject, panel.transform.Find("Text").gameObject });
		}
		return holder;
	}
}
