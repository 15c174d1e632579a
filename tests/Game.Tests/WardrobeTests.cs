/*
 * Drives the wardrobe, pro dancer and costume designer screens through the environment's scripted
 * play, where taps name methods and clicks name scene paths. The tests check what the dancer
 * wears, what each list shows and what the fake server's profile holds after a purchase. Most
 * tests reach the wardrobe through ToWardrobe and call Dressed between choices, so the asserts
 * read the dancer only after her swaps have settled. Server state is read only under its Sync
 * lock, and Restart shows what survives a new start.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class WardrobeTests
{
	/// <summary>
	/// Root path of the wardrobe's item panels; the helpers append a panel and list name to it.
	/// </summary>
	const string Lists = "WardrobeScene/WardrobeUI/Wardrobe/";

	// The dancers are dressed from the profile over the first frames; the play waits for that.
	static readonly string[] ToWardrobe = { "scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
		"tap SwitchManagedScene.SwitchTo WardrobeScene", "scene WardrobeScene", "frames 30" };

	// The dancers dress over several frames, and a swap waits for the one before it: the test waits till they are dressed.
	static void Dressed() => Assert.True(EngineLoop.RunUntil(() => CharacterCustomisation.ActiveStreamingCharacters == 0 && !string.IsNullOrEmpty(Female.m_currentCharacterInfo.clothingId), 600));

	/// <summary>
	/// Looked up on every use, so it finds the dancer of the current scene even after a restart or
	/// scene switch.
	/// </summary>
	static CharacterCustomisation Female => GameObject.Find("WardrobeScene/Couple/Female").GetComponent<CharacterCustomisation>();

	/// <summary>
	/// Gives the ids of the list's active thumbnails only, in hierarchy order; hidden items are
	/// left out, unlike in Item below.
	/// </summary>
	static string[] Shown(string list) => GameObject.Find(Lists + list).GetComponentsInChildren<ThumbnailItem>().Select(i => i.m_itemId).ToArray();

	// The item of the list at its place on the screen, as the list ordered it.
	static string Item(string list, string itemId) =>
		Lists + list + "/" + GameObject.Find(Lists + list).GetComponentsInChildren<ThumbnailItem>(true).Single(i => i.m_itemId == itemId).name;

	[Fact]
	public void The_wardrobe_lists_the_clothes_filters_them_by_dance_and_dresses_the_player_in_the_chosen_items()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);

		// Opened from the map, the wardrobe lists no clothes until a filter is tapped; the taps
		// pass the dance type's integer value.
		Assert.Empty(Shown("ClothingPanel/List"));
		env.Play("tap WardrobeContentPopulator.FilterItems " + (int)DanceScript.DanceType.Jive);
		Assert.Equal(new[] { "CLOTHES2", "CLOTHES3" }, Shown("ClothingPanel/List").OrderBy(id => id));
		// -1 clears the dance filter, so all four dresses are listed, against two for Jive.
		env.Play("tap WardrobeContentPopulator.FilterItems -1");
		Assert.Equal(4, Shown("ClothingPanel/List").Length);

		// Each choice comes after Dressed, so the swap before it has finished when the next one
		// starts.
		Dressed();
		// Item gives the thumbnail's object name, because the list orders its children itself and
		// the name, not the id, forms the click path.
		env.Play("click " + Item("ClothingPanel/List", "CLOTHES9"), "frames 5", "tap WardrobeContentPopulator.ShowHairStyles");
		Assert.Equal(new[] { "HAIR1", "HAIR2" }, Shown("HairPanel/List").OrderBy(id => id));
		Dressed();
		env.Play("click " + Item("HairPanel/List", "HAIR2"), "frames 5");
		Dressed();

		Assert.Equal("CLOTHES9", Female.m_currentCharacterInfo.clothingId);
		Assert.Equal("HAIR2", Female.m_currentCharacterInfo.hairId);
		Assert.Equal("CLOTHES9", GameObject.Find("WardrobeScene/WardrobeUI/DressName").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void A_chosen_hair_colour_is_put_on_the_hair()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);
		Dressed();
		// A plain Standard material replaces the hair's, so the colour read at the end can come
		// only from the swap.
		Female.m_hairRenderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		// The recipe's colour is set to red so the chosen colour has a known value to compare.
		Female.GetHairClrRecipe("HAIRCLR2").m_color = Color.red;

		env.Play("tap WardrobeContentPopulator.ShowHairColours");
		env.Play("click " + Item("HairClrPanel/List", "HAIRCLR2"), "frames 5");
		Dressed();

		Assert.Equal("HAIRCLR2", Female.m_currentCharacterInfo.hairClrId);
		// The hair colour goes to the material property _base, not the _Color used by the plain
		// swap test.
		Assert.Equal(Color.red, Female.m_hairRenderer.materials[0].GetColor("_base"));
	}

	[Fact]
	public void The_outfit_is_saved_to_the_profile_when_leaving_its_unowned_hair_paid_for_and_comes_back_after_a_restart()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);
		// The filter is cleared first so that CLOTHES9 is in the list to click.
		env.Play("tap WardrobeContentPopulator.FilterItems -1");
		Dressed();
		env.Play("click " + Item("ClothingPanel/List", "CLOTHES9"), "frames 5", "tap WardrobeContentPopulator.ShowHairStyles");
		Dressed();
		env.Play("click " + Item("HairPanel/List", "HAIR2"), "frames 5");
		Dressed();
		// HAIR2 costs 25 gems (the catalogue): closing asks to keep and pay for it.
		env.Play("tap WardrobeContentPopulator.CloseWardrobe", "frames 5");
		// The active return-items button shows that the confirmation panel opened instead of the
		// wardrobe closing at once.
		Assert.True(GameObject.Find("WardrobeScene/WardrobeUI/PurchasePanels/BuyConfirmationPanel/ReturnItemsButton").activeInHierarchy);
		// Buying, then waiting for the map scene, completes the save; the profile is read only
		// after that.
		env.Play("click WardrobeScene/WardrobeUI/PurchasePanels/BuyConfirmationPanel/BuyButton", "scene MapScene");
		lock (env.Server.Sync)
		{
			GameServer.Profile profile = env.Server.Profiles.Values.Single();
			JObject character = (JObject)profile.Info["character"];
			Assert.Equal("CLOTHES9", (string)character["clothingId"]);
			Assert.Equal("HAIR2", (string)character["hairId"]);
			// The start gives 100 gems, so after the 25 for HAIR2 the server holds 75, and the
			// hair is owned once.
			Assert.Equal(1, profile.Inventory["HAIR2"]);
			Assert.Equal(100 - 25, profile.HardCurrency);
		}

		// The restart drops the local state; the assertions below show that the outfit came back
		// from the saved profile.
		env.Restart();
		env.Play("scene MapScene", "tap SwitchManagedScene.SwitchTo WardrobeScene", "scene WardrobeScene", "frames 5");
		Dressed();

		Assert.Equal("CLOTHES9", Female.m_currentCharacterInfo.clothingId);
		Assert.Equal("HAIR2", Female.m_currentCharacterInfo.hairId);
	}

	[Fact]
	public void A_worn_necklace_the_player_does_not_own_and_cannot_pay_for_is_taken_off_on_closing()
	{
		using var env = new GameEnvironment();
		// Ten gems are too few for the necklace's 30.
		env.Server.Config.StartingHardCurrency = 10;
		env.Play(ToWardrobe);
		env.Play("tap WardrobeContentPopulator.ShowAmulets");
		Dressed();
		env.Play("click " + Item("AmuletPanel/List", "AMULET3"), "frames 5");
		Dressed();
		Assert.Equal("AMULET3", Female.m_currentCharacterInfo.amuletId);

		// It costs 30 gems of the 10: closing opens the not-enough panel, whose take-off button leaves without it.
		env.Play("tap WardrobeContentPopulator.CloseWardrobe", "frames 5");
		// It offers the gem pack, which its closing names.
		Assert.Equal("500", GameObject.Find("WardrobeScene/WardrobeUI/PurchasePanels/NotEnoughCurrencyPanel/BuyGemsPanel/BuyGemsButton/Quantity").GetComponent<UnityEngine.UI.Text>().text);
		env.Play("click WardrobeScene/WardrobeUI/PurchasePanels/NotEnoughCurrencyPanel/ReturnItemsButton", "scene MapScene");
		// Leaving by the take-off button records the insufficient-funds exit with the pack that
		// was offered.
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "insufficientFundsExit" && (string)e.Parameters["pack_offered"] == "500");
		lock (env.Server.Sync)
		{
			GameServer.Profile profile = env.Server.Profiles.Values.Single();
			// Nothing was bought or charged: the saved amulet is not AMULET3, it is not owned, and
			// the 10 gems are untouched.
			Assert.NotEqual("AMULET3", (string)profile.Info["character"]["amuletId"]);
			Assert.False(profile.Inventory.ContainsKey("AMULET3"));
			Assert.Equal(10, profile.HardCurrency);
		}
		// The local profile's female dancer wears AMULET10 once the unpaid necklace is taken off.
		Assert.Equal("AMULET10", Object.FindObjectOfType<PlayerProfile>().FemaleCharacter.amuletId);
	}

	[Fact]
	public void A_selfie_moves_its_daily_challenge_on_and_its_share_goes_to_the_devices_share()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);
		// Clearing the recorded static Java calls lets Single below find the share call alone.
		AndroidJavaObject.StaticCalls.Clear();
		env.Play("tap SelfieScript.TakeSelfie");
		// The daily challenge is already complete here, before the photo appears.
		Assert.True(DailyChallengeManager.FindActiveChallenge(DailyChallengeEntries.Challenge.TakeSelfieInWardrobe).HasCompleted());
		// The photo appears over later frames, so the test polls for up to 300 frames.
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("WardrobeScene/Selfie/Photo") != null, 300));
		Assert.NotNull(GameObject.Find("WardrobeScene/WardrobeUI"));

		env.Play("click WardrobeScene/Selfie/Photo/ShareButton");
		// The share is a static Java call. Its arguments are the activity, the path of the saved
		// image and, at index 3, a fixed tag; index 2 is not checked.
		var share = AndroidJavaObject.StaticCalls.Single(c => c.Key == "com.valdaro.Custom.Custom.ShareImage").Value;
		Assert.Equal("android.app.Activity", share[0].ToString());
		Assert.True(System.IO.File.Exists((string)share[1]));
		Assert.Equal("#dwtsgame", share[3]);
	}

	[Fact]
	public void An_accessory_that_does_not_go_with_the_hair_is_left_out_of_the_accessory_list()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);
		// Head accessories are listed by the placement's integer value; with the starting hair,
		// ACCESSORY1 is offered.
		env.Play("tap WardrobeContentPopulator.ShowAccessories " + (int)AccessoryPlacement.Head);
		Assert.Equal(new[] { "ACCESSORY1" }, Shown("AccessoryPanel/List"));

		env.Play("tap WardrobeContentPopulator.ShowHairStyles");
		// Choosing HAIR2 and reopening the head list makes the list check the accessory against
		// the new hair.
		env.Play("click " + Item("HairPanel/List", "HAIR2"), "frames 5", "tap WardrobeContentPopulator.ShowAccessories " + (int)AccessoryPlacement.Head);

		Assert.True(Female.IsAccessoryExcluded("ACCESSORY1"));
		Assert.Empty(Shown("AccessoryPanel/List"));
	}

	[Fact]
	public void A_swap_waits_for_its_layer_while_another_swap_of_its_kind_holds_it_and_each_kind_draws_at_its_own_queue()
	{
		using var env = new GameEnvironment();
		LocalRenderQueueController controller = LocalRenderQueueController.Instance;
		// Only the colour swap's link is added; the cloth swap finds a link with increment 3 in
		// the controller already, as the assertion further down shows.
		controller.m_links.Add(new CharacterLayerLink { m_operationType = "ColourSwapOperation", m_renderQueueInc = 2, m_layerMaskAndKeywords = "MASK_SKIN" });
		// A bare renderer is made outside any played scene, because the test drives the controller
		// directly.
		var renderer = new GameObject("Top").AddComponent<SkinnedMeshRenderer>();
		renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		var first = new ColourSwapOperation(new Renderer[] { renderer }, Color.red, "_Color");
		var second = new ColourSwapOperation(new Renderer[] { renderer }, Color.blue, "_Color");
		var cloth = new ClothParametersSwapOperation(renderer.gameObject, "cloth/params", renderer, "cloth/mesh");
		CharacterLayerLink link;

		// The first colour swap takes the link's layer; a second swap of the same kind is refused
		// while the first holds it.
		Assert.True(controller.GetLayerMask(null, first, out link));
		Assert.False(controller.GetLayerMask(null, second, out link));
		// Completing the first releases the layer; null layers are passed, since only the queue is
		// checked here.
		first.Complete(3000 + link.m_renderQueueInc, null);
		Assert.True(controller.GetLayerMask(null, second, out link));
		// A swap of another kind gets its own link at once, even while the second colour swap
		// holds its layer.
		Assert.True(controller.GetLayerMask(null, cloth, out link));
		Assert.Equal(3, link.m_renderQueueInc);
		cloth.Complete(3000 + link.m_renderQueueInc, null);

		// The cloth swap completed last, so the material carries its queue, 3000 + 3 = 3003, not
		// the colour swap's 3002.
		Assert.Equal(3003, renderer.sharedMaterials[0].renderQueue);
	}

	[Fact]
	public void The_pro_dancer_panel_upgrades_the_partner_and_buys_another_with_gems_through_the_server()
	{
		using var env = new GameEnvironment();
		// 200 gems cover both the 30 for the upgrade and the 80 for the purchase below.
		env.Server.Config.StartingHardCurrency = 200;
		const string Pros = "WardrobeScene/WardrobeUI/ProDancers/";
		env.Play(ToWardrobe);
		env.Play("tap WardrobeProDancerPopulator.Populate");
		Assert.Equal(new[] { "ALONZO", "MARCO" }, GameObject.Find(Pros + "ProPanel/List").GetComponentsInChildren<ThumbnailItem>().Select(i => i.m_itemId));
		// Before the upgrade the partner gives no bonus moves in full dance training.
		Assert.Equal(0, ProDancers.Instance.BonusMoves(GameManager.CoreLoopTypeEnum.FullDanceTraining));

		// Alonzo's upgrade button fills his chemistry meter for 30 gems, which brings his second ability.
		env.Play("click " + Pros + "ProPanel/List/ProItem_0/UpgradeButton", "frames 20");
		Assert.Equal(2, ProDancers.Instance.BonusMoves(GameManager.CoreLoopTypeEnum.FullDanceTraining));

		// A first tap on Marco shows him, a second opens his info with the price, the paid button buys him.
		env.Play("click " + Pros + "ProPanel/List/ProItem_1", "frames 10", "click " + Pros + "ProPanel/List/ProItem_1", "frames 2");
		Assert.Equal("80", GameObject.Find(Pros + "ProInfo/Root/UI/Paid/Cost").GetComponent<UnityEngine.UI.Text>().text);
		env.Play("click " + Pros + "ProInfo/Root/UI/Paid/PaidButton", "frames 20");

		Assert.Equal("Marco", GameObject.Find(Pros + "ProPanel/ProName").GetComponent<UnityEngine.UI.Text>().text);
		lock (env.Server.Sync)
		{
			GameServer.Profile profile = env.Server.Profiles.Values.Single();
			// 200 - 30 - 80 = 90 gems remain; the chosen partner is kept in the profile's
			// key-value store and is owned once.
			Assert.Equal(200 - 30 - 80, profile.HardCurrency);
			Assert.Equal("MARCO", (string)profile.Kv["ProDancerID"]);
			Assert.Equal(1, profile.Inventory["PRODANCER_MARCO"]);
		}
	}

	[Fact]
	public void A_paid_respin_costs_gems_on_the_server_and_the_chosen_dance_becomes_the_weeks_training_that_the_pro_dancer_names()
	{
		using var env = new GameEnvironment();
		// Two dances with a move each: a respin needs another dance to choose.
		env.Server.Config.StartingInventory = JArray.Parse(@"[ { ""id"": ""MOVECARDQS1"", ""quantity"": 1 }, { ""id"": ""MOVECARDJV1"", ""quantity"": 1 } ]");
		const string Room = "MapScene/RedRoom/";
		// The first three steps stop on the map with the tutorial switched off, and the red room's
		// buttons are used from there.
		env.Play(ToWardrobe.Take(3).Concat(new[] { "frames 30" }).ToArray());

		// This respin is a paid one: the server charges 5 of the starting 100 gems.
		env.Play("click " + Room + "ProDancerButton", "frames 2", "click " + Room + "ProDancerPopup/Respin/RespinTrainingButton", "frames 30");
		lock (env.Server.Sync)
			Assert.Equal(100 - 5, env.Server.Profiles.Values.Single().HardCurrency);

		// The respin opens the dance select with a card per dance with a move; Jive's card re-rolls the week's training.
		DanceInformationPanel[] cards = GameObject.Find(Room + "DanceSelect/Dances").GetComponentsInChildren<DanceInformationPanel>();
		Assert.Equal(new[] { DanceScript.DanceType.Quickstep, DanceScript.DanceType.Jive }, cards.Select(c => c.DanceType));
		// The card's button is invoked directly, not clicked by path.
		cards[1].GetButton().onClick.Invoke();
		env.Play("frames 30");
		// The week's single-move training now uses Jive.
		Assert.Equal(DanceScript.DanceType.Jive, Object.FindObjectOfType<Match3Objectives>().m_objectiveLists[GameManager.CoreLoopTypeEnum.SingleMoveTraining].m_danceType);
		// The respin closed the pro dancer's popup; the chosen dance closes the select and opens it again, naming the new dance.
		Assert.Null(GameObject.Find(Room + "DanceSelect"));
		Assert.Equal(DanceScript.DanceToDanceName(DanceScript.DanceType.Jive), GameObject.Find(Room + "ProDancerPopup/ChoicePanel/TrainingPanel/DanceName").GetComponent<UnityEngine.UI.Text>().text);
		// The select's back button does the same without a dance chosen.
		env.Play("click " + Room + "ProDancerPopup/Respin/RespinTrainingButton", "frames 30", "click " + Room + "DanceSelect/BackToRedroom", "frames 5");
		Assert.Null(GameObject.Find(Room + "DanceSelect"));
		Assert.NotNull(GameObject.Find(Room + "ProDancerPopup/ChoicePanel"));
	}

	[Fact]
	public void The_costume_designer_recommends_a_dress_for_the_weeks_dance_and_its_accessories_sells_them_and_saves_the_costume()
	{
		using var env = new GameEnvironment();
		// The player owns the recommended hair, which costs gems (so the designer puts it on), and has 30 gems.
		env.Server.Config.StartingInventory.Add(JObject.Parse(@"{ ""id"": ""HAIR2"", ""quantity"": 1 }"));
		env.Server.Config.StartingHardCurrency = 30;
		const string Designer = "MapScene/RedRoom/CostumeDesignerPopup/";
		// The costume designer is opened from the red room on the map, not from the wardrobe.
		env.Play(ToWardrobe.Take(3).Concat(new[] { "frames 30", "click MapScene/RedRoom/CostumeDesignerButton", "frames 5" }).ToArray());
		// The dress worn, and the player's other Quickstep dress as the optimal one.
		Assert.Equal(new[] { "CLOTHES1", "CLOTHES9", "CLOTHES1" }, GameObject.Find(Designer + "Dresses").GetComponentsInChildren<ThumbnailItem>().Select(i => i.m_itemId));
		// The optimal slot's thumbnail is found by component, since its object name is not known
		// in advance.
		env.Play("click " + Designer + "Dresses/Optimal/" + GameObject.Find(Designer + "Dresses/Optimal").GetComponentInChildren<ThumbnailItem>().name, "frames 5");
		ThumbnailItem[] accessories = GameObject.Find(Designer + "Accessories/List").GetComponentsInChildren<ThumbnailItem>();
		// The accessories recommended for CLOTHES9 are hair, shoes and makeup, in that order, and
		// the indices below rely on it.
		Assert.Equal(new[] { "HAIR2", "SHOES2", "MAKEUP2" }, accessories.Select(i => i.m_itemId));
		// Clicking the owned hair puts it on at no charge, as the final balance shows.
		env.Play("click " + Designer + "Accessories/List/" + accessories[0].name, "frames 5");
		// The shoes' buy button pays for them (20 gems) and the designer wears them; the makeup's (15) finds 10 gems: the not-enough panel.
		env.Play("click " + Designer + "Accessories/List/" + accessories[1].name + "/BuyButton", "frames 60");
		Assert.True(accessories[1].transform.Find("equippedItemPanel").gameObject.activeSelf);
		// The makeup costs 15 of the remaining 10, so the shop's not-enough panel opens.
		env.Play("click " + Designer + "Accessories/List/" + accessories[2].name + "/BuyButton", "frames 5");
		Assert.NotNull(GameObject.Find("MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel"));
		// Cancel closes that panel, and Done then saves the costume and closes the designer.
		env.Play("click MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel/CancelButton", "click " + Designer + "DoneButton", "frames 20");

		Assert.False(GameObject.Find("MapScene/RedRoom").transform.Find("CostumeDesignerPopup").gameObject.activeSelf);
		lock (env.Server.Sync)
		{
			JObject character = (JObject)env.Server.Profiles.Values.Single().Info["character"];
			Assert.Equal("CLOTHES9", (string)character["clothingId"]);
			Assert.Equal("HAIR2", (string)character["hairId"]);
			Assert.Equal("SHOES2", (string)character["shoesId"]);
			// Only the shoes were paid for: 30 - 20 = 10.
			Assert.Equal(10, env.Server.Profiles.Values.Single().HardCurrency);
		}
	}

	[Fact]
	public void The_costume_designer_shows_its_dresses_on_a_later_start()
	{
		using var env = new GameEnvironment();
		// Only the map is reached before the restart, so the dresses must show on the later start
		// without the wardrobe having been opened.
		env.Play(ToWardrobe.Take(3).ToArray());
		env.Restart();
		env.Play("scene MapScene", "frames 30", "click MapScene/RedRoom/CostumeDesignerButton", "frames 5");

		Assert.Equal(new[] { "CLOTHES1", "CLOTHES9", "CLOTHES1" }, GameObject.Find("MapScene/RedRoom/CostumeDesignerPopup/Dresses").GetComponentsInChildren<ThumbnailItem>().Select(i => i.m_itemId));
	}

	[Fact]
	public void A_pro_dancers_upgrade_short_of_gems_opens_the_not_enough_currency_panel_and_costs_nothing()
	{
		using var env = new GameEnvironment();
		env.Server.Config.StartingHardCurrency = 10;
		env.Play(ToWardrobe);
		// The upgrade costs 30 and only 10 gems are held, so it is refused.
		env.Play("tap WardrobeProDancerPopulator.Populate", "click WardrobeScene/WardrobeUI/ProDancers/ProPanel/List/ProItem_0/UpgradeButton", "frames 20");

		Assert.True(GameObject.Find("WardrobeScene/WardrobeUI/ProDancers/PurchasePanels/NotEnoughCurrencyPanel").activeInHierarchy);
		// Its text names the gems missing: the upgrade's 30 less the 10 held.
		Assert.Equal("Not enough gems: you need 20 more.", GameObject.Find("WardrobeScene/WardrobeUI/ProDancers/PurchasePanels/NotEnoughCurrencyPanel/Text").GetComponent<UnityEngine.UI.Text>().text);
		// It offers the gem pack, which its close button names.
		Assert.Equal("500", GameObject.Find("WardrobeScene/WardrobeUI/ProDancers/PurchasePanels/NotEnoughCurrencyPanel/BuyGemsPanel/BuyGemsButton/Quantity").GetComponent<UnityEngine.UI.Text>().text);
		// Closing records the insufficient-funds exit and names the offered pack.
		env.Play("click WardrobeScene/WardrobeUI/ProDancers/PurchasePanels/NotEnoughCurrencyPanel/CloseButton");
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "insufficientFundsExit" && (string)e.Parameters["pack_offered"] == "500");
		// No upgrade happened: there are no bonus moves and the 10 gems are kept.
		Assert.Equal(0, ProDancers.Instance.BonusMoves(GameManager.CoreLoopTypeEnum.FullDanceTraining));
		lock (env.Server.Sync)
			Assert.Equal(10, env.Server.Profiles.Values.Single().HardCurrency);
	}

	[Fact]
	public void The_pro_dancer_panel_shows_the_partners_abilities_and_an_upgrade_unlocks_the_next()
	{
		using var env = new GameEnvironment();
		const string Abilities = "WardrobeScene/WardrobeUI/ProDancers/ProPanel/Abilities/";
		env.Play(ToWardrobe);
		env.Play("tap WardrobeProDancerPopulator.Populate");
		ProDancerAbilityButton[] abilities = GameObject.Find(Abilities + "Slider").GetComponentsInChildren<ProDancerAbilityButton>();
		// The first ability is open from the start and the second is locked, with the rehearsal
		// text in its popup.
		Assert.Equal(new[] { false, true }, abilities.Select(a => a.transform.Find("Locked").gameObject.activeSelf));
		Assert.Equal("Extra moves in rehearsals", abilities[1].transform.Find("Popup/Text").GetComponent<UnityEngine.UI.Text>().text);

		// The upgrade is paid from the default starting gems.
		env.Play("click WardrobeScene/WardrobeUI/ProDancers/ProPanel/List/ProItem_0/UpgradeButton", "frames 20");

		abilities = GameObject.Find(Abilities + "Slider").GetComponentsInChildren<ProDancerAbilityButton>();
		Assert.Equal(new[] { false, false }, abilities.Select(a => a.transform.Find("Locked").gameObject.activeSelf));
		// The chemistry slider has moved off zero after the upgrade.
		Assert.True(GameObject.Find(Abilities + "Slider").GetComponent<UnityEngine.UI.Slider>().value > 0f);
	}

	[Fact]
	public void An_unowned_dress_shows_where_it_is_won_and_is_not_worn()
	{
		using var env = new GameEnvironment();
		env.Play(ToWardrobe);
		env.Play("tap WardrobeContentPopulator.FilterItems -1");
		Dressed();
		// CLOTHES2 is listed but not in the starting inventory.
		env.Play("click " + Item("ClothingPanel/List", "CLOTHES2"), "frames 5");

		// The click leaves the starting dress, CLOTHES1, on the dancer.
		Assert.Equal("CLOTHES1", Female.m_currentCharacterInfo.clothingId);
		// The hint is the only popup panel active in the scene; Single fails if another one is
		// open.
		PopupPanelScript hint = Object.FindObjectsOfType<PopupPanelScript>().Single(p => p.gameObject.activeInHierarchy);
		Assert.Equal("Win this dress from a gacha bag on the map", hint.m_panelTextBody.text);
	}
}
