/*
 * Checks the shops and purchases end to end, comparing the player's gems and inventory on the test
 * server, read under its Sync lock through ServerGems, with the local profile and the UI. Shared
 * step arrays reach the map past the tutorial and run the dance shop's first-open tutorial, and
 * MessengerTests and OptionsTests reuse them. Most tests start from the 100 gems the free bag and
 * VIP tests see untouched, so expected balances are sums from there. Real payments are stood in by
 * StandInStore, with the transaction id also added to the server's PaidTransactions; without that,
 * billing is refused and an iapFailed event is recorded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Boots to the live round, opens the dev menu, ends the tutorial, moves to the map and waits
	/// 60 frames; the dev menu stays open until a test closes it.
	/// </summary>
	static readonly string[] s_toMap = { "scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "frames 60" };

	// The map's dance shop button; its first opening runs its tutorial, which the heading's OK, the Quickstep's card and its info panel's close end.
	internal static readonly string[] DanceShopTutorial = { "click MapScene/DanceShopButton", "frames 65", "click DanceShopScene/DanceShopPopup/Heading/OkButton", "frames 45",
		"click DanceShopScene/DanceShopPopup/Scroll/Dances/DanceShopSelect(Clone)[3]/UnlockPanel", "frames 5", "click DanceShopScene/DanceShopPopup/DanceInfoPanel/CloseButton" };

	// The Charleston's card after the shop's tutorial (the fame map's locked Jive comes first, the player's Quickstep last).
	internal const string CharlestonCard = "click DanceShopScene/DanceShopPopup/Scroll/Dances/DanceShopSelect(Clone)[2]/UnlockPanel";

	// The dance shop's buy confirmation's buy button.
	internal const string DanceShopBuy = "click DanceShopScene/DanceShopPopup/PurchasePanel/BuyConfirmationPanel/BuyButton";

	// The Charleston bought with gems after the shop's tutorial.
	static readonly string[] s_charlestonBought = DanceShopTutorial.Concat(new[] { CharlestonCard, "tap DanceShopManager.DiamondPurchase 30", DanceShopBuy, "frames 100" }).ToArray();

	/// <summary>
	/// Every test runs with a single profile, so Single takes that profile's gem count under the
	/// server's lock.
	/// </summary>
	static int ServerGems(GameEnvironment env)
	{
		lock (env.Server.Sync)
			return env.Server.Profiles.Values.Single().HardCurrency;
	}

	[Fact]
	public void Energy_refill_is_paid_in_gems_through_the_server_and_stops_at_the_maximum()
	{
		using var env = new GameEnvironment();
		// Starting energy is lowered so that a refill has room to add energy; the check expects 50
		// afterwards.
		env.Server.Config.General["energyData"]["startingEnergy"] = 15;
		env.Play(s_toMap);

		env.Play("tap BuyEnergyRenderer.checkCurrency", "frames 60");

		// The refill takes 20 of the starting 100 gems, giving 80 on the server, in the profile
		// and in the shop's gems bar alike.
		Assert.Equal(80, ServerGems(env));
		Assert.Equal(80, Object.FindObjectOfType<PlayerProfile>().HardCurrency);
		Assert.Equal("80", GameObject.Find("ShopScene/Shop/GemsBar").GetComponent<Text>().text);
		lock (env.Server.Sync)
			Assert.Equal(50, env.Server.EnergyNow(env.Server.Profiles.Values.Single()), 0);
		Assert.Equal("50", GameObject.Find("MapScene/TopBar/Energy/Value").GetComponent<Text>().text);
	}

	[Fact]
	public void Too_few_gems_open_the_not_enough_currency_panel_whose_gem_pack_billing_refuses()
	{
		using var env = new GameEnvironment();
		env.Server.Config.StartingHardCurrency = 10;
		env.Play(s_toMap);

		// Ten gems are too few for the refill, so the not-enough panel opens offering a gem pack.
		env.Play("tap BuyEnergyRenderer.checkCurrency", "frames 5");
		Assert.True(GameObject.Find("MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel/BuyGemsPanel/BuyGemsButton").activeInHierarchy);
		DeltaDNA.DDNA.Instance.RecordedEvents.Clear();
		// Events are cleared first, so the iapFailed check can only match the refused billing for
		// the gem pack.
		env.Play("tap PurchasePanelsHelper.GetNow", "frames 30");

		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "iapFailed");
		Assert.Null(GameObject.Find("MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel"));
		// After the refusal the panel is gone, the spinner is off and the 10 gems are untouched.
		Assert.False(ShopManager.GetInstance().IsSpinnerActive());
		Assert.Equal(10, ServerGems(env));
		Assert.Equal(10, Object.FindObjectOfType<PlayerProfile>().HardCurrency);
	}

	[Fact]
	public void A_paid_bag_is_bought_through_the_server_and_its_amulet_revealed_and_owned()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);

		env.Play("tap DevOptionsMenu.CloseDevMenu", "click MapScene/Gacha/GachaPick/PremiumBag", "frames 100", "tap GalvodorApiGacha.OnClickNext", "frames 5");

		string amulet;
		lock (env.Server.Sync)
			amulet = env.Server.Profiles.Values.Single().Inventory.Keys.Single(id => id.StartsWith("AMULET"));
		// 100 - 60 + 10 = 50 is the server balance expected after the paid bag.
		Assert.Equal(100 - 60 + 10, ServerGems(env));
		Assert.Equal(1, Object.FindObjectOfType<PlayerInventory>().GetQuantityOf(amulet));
		Assert.Equal("=1", GameObject.Find("MapScene/Gacha/OpenTheBox/Results/TotalQuantity").GetComponent<Text>().text);
		Assert.True(GameObject.Find("MapScene/Gacha/OpenTheBox/Results/ItemPanel").activeInHierarchy);
	}

	[Fact]
	public void The_free_bag_starts_its_timer_and_locks_its_button()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		Assert.True(GameObject.Find("MapScene/Gacha/GachaPick/FreeBag/Button").GetComponent<Button>().interactable);

		env.Play("tap GachaTrigger.Trigger", "frames 100");

		lock (env.Server.Sync)
			Assert.Contains(env.Server.Profiles.Values.Single().Inventory.Keys, id => id.StartsWith("AMULET"));
		Assert.Equal(100, ServerGems(env));
		// The free bag costs nothing, leaving 100 gems, and its timer starts just under four hours
		// while its button is locked.
		Assert.StartsWith("03:59:", GameObject.Find("MapScene/Gacha/GachaPick/FreeBag/Timer").GetComponent<Text>().text);
		Assert.False(GameObject.Find("MapScene/Gacha/GachaPick/FreeBag/Button").GetComponent<Button>().interactable);
	}

	[Fact]
	public void The_maps_button_opens_the_dance_shop_whose_tutorial_ends_in_a_shop_that_sells_and_offers_the_gem_pack()
	{
		using var env = new GameEnvironment();
		env.Server.Config.StartingHardCurrency = 10;
		env.Play(s_toMap);
		// The first opening runs the shop's tutorial; the player's clicks end it, saved on the server, and it does not run again.
		// Its first line names the player named on this visit, with no dimmer over it.
		env.Play("tap DevOptionsMenu.CloseDevMenu", "tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName", "frames 60");
		// Only the opening and its wait run here, so the tutorial's first heading can be checked
		// before any click.
		env.Play(DanceShopTutorial.Take(2).ToArray());
		Assert.Equal("Welcome to the dance shop, Bella!", GameObject.Find("DanceShopScene/DanceShopPopup/Heading").GetComponent<Text>().text);
		Assert.Null(GameObject.Find("DanceShopScene/DanceShopPopup/Dimmer"));
		// The Quickstep's info panel names its moves; those above the new player's level 1 are locked, and it names the next one's level.
		env.Play(DanceShopTutorial.Skip(2).Take(4).ToArray());
		const string info = "DanceShopScene/DanceShopPopup/DanceInfoPanel/";
		Assert.Equal("Reach Quickstep level 2 to unlock Running Finish", GameObject.Find(info + "UnlockLevel").GetComponent<Text>().text);
		// Moves 1 to 5 are probed for a lock icon: the first two are open at level 1 and the last
		// three are locked.
		Assert.Equal(new[] { false, false, true, true, true }, Enumerable.Range(1, 5).Select(i => GameObject.Find(info + "Move" + i + "/LockIcon") != null));
		// Index 2 of the Quickstep's move pool is the third move, whose name must match Move3's
		// label.
		Assert.Equal(DanceScript.DanceMoveToDanceMoveName(DanceScript.GetMovesPoolForDance(DanceScript.DanceType.Quickstep)[2]), GameObject.Find(info + "Move3/Name").GetComponent<Text>().text);
		env.Play(DanceShopTutorial.Skip(6).ToArray());
		Assert.False(FtueStoreState.IsInFTUE());
		lock (env.Server.Sync)
			Assert.Equal("End", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
		env.Play(CharlestonCard);

		DeltaDNA.DDNA.Instance.RecordedEvents.Clear();
		env.Play("tap DanceShopManager.Iap", "frames 10");
		// The real-money route fails in billing with the dance's product id, and the move card is
		// not granted.
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "iapFailed" && (string)e.Parameters["productID"] == "dance_charleston");
		Assert.False(Object.FindObjectOfType<PlayerInventory>().HasAnyOf("MOVECARDCH1"));

		// Short of gems, the not-enough panel offers the gem pack, which the test has paid for.
		env.Play("tap DanceShopManager.DiamondPurchase 30");
		Assert.True(GameObject.Find("DanceShopScene/DanceShopPopup/PurchasePanel/NotEnoughCurrencyPanel/BuyGemsPanel/BuyGemsButton").activeInHierarchy);
		UnityEngine.Purchasing.StandInStore.CompleteNextPurchaseForTest("{\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"s\\\"}\"}", "t1");
		lock (env.Server.Sync)
			env.Server.PaidTransactions.Add("t1");
		env.Play("tap PurchasePanelsHelper.GetNow");
		// 10 gems plus the 500 pack gives 510, which the profile reaches once the server credits
		// the purchase.
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<PlayerProfile>().HardCurrency == 510, 300));
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "insufficientFundsExit" && (string)e.Parameters["pack_offered"] != "0");
		// The dance shop's confirmation always asks: its cancel pays nothing, its buy button pays.
		env.Play("tap DanceShopManager.DiamondPurchase 30", "click DanceShopScene/DanceShopPopup/PurchasePanel/BuyConfirmationPanel/CancelButton", "frames 30");
		// The cancel charges nothing, so the server still holds 510.
		Assert.Equal(510, ServerGems(env));
		env.Play("tap DanceShopManager.DiamondPurchase 30", DanceShopBuy, "frames 100");

		// Only the confirmed buy charges the 30 gems, leaving 480, and the server grants both the
		// Charleston move card and its dress.
		Assert.Equal(480, ServerGems(env));
		lock (env.Server.Sync)
		{
			Assert.Equal(1, env.Server.Profiles.Values.Single().Inventory["MOVECARDCH1"]);
			Assert.Equal(1, env.Server.Profiles.Values.Single().Inventory["CLOTHES60"]);
		}
		Assert.True(Object.FindObjectOfType<PlayerInventory>().HasAnyOf("MOVECARDCH1"));
		Assert.Equal("1", Object.FindObjectsOfType<DanceShopSelect>().Single(c => c.CachedSetting.DanceType == DanceScript.DanceType.Charleston).transform.Find("Level").GetComponent<Text>().text);
	}

	[Fact]
	public void A_start_in_the_shops_tutorial_opens_the_shop_again_and_its_end_leaves_the_maps_tutorial_backdrop_and_offers_the_button()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		// The restart falls while the shop's tutorial has only been opened, before any of its
		// clicks.
		env.Play(DanceShopTutorial.Take(2).ToArray());
		env.Restart();
		env.Play("scene MapScene", "frames 65");
		// After the restart the map shows the tutorial backdrop with no shop button, because the
		// tutorial is still running.
		Assert.NotNull(GameObject.Find("MapScene/RedroomStatus/FtueBackdrop"));
		Assert.Null(GameObject.Find("MapScene/DanceShopButton"));
		// The remaining tutorial steps end it, after which a normal or live backdrop replaces the
		// tutorial one and the button appears.
		env.Play(DanceShopTutorial.Skip(2).ToArray());
		Assert.NotNull(GameObject.Find("MapScene/RedroomStatus/NormalBackdrop") ?? GameObject.Find("MapScene/RedroomStatus/LiveBackdrop"));
		Assert.Null(GameObject.Find("MapScene/RedroomStatus/FtueBackdrop"));
		Assert.NotNull(GameObject.Find("MapScene/DanceShopButton"));
	}

	/// <summary>
	/// Finds the named child of the card and tells whether it is active in the hierarchy; a missing
	/// child throws and fails the test.
	/// </summary>
	static bool Shows(DanceShopSelect card, string part)
	{
		return card.transform.Find(part).gameObject.activeInHierarchy;
	}

	[Fact]
	public void The_fame_maps_dance_is_shown_as_the_maps_until_its_fans_are_won_then_its_step_shows_it_and_the_shop_tells_of_it_once()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		Assert.Null(GameObject.Find("MapScene/DanceShopButton/NewDance"));
		env.Play(DanceShopTutorial);
		const string heading = "DanceShopScene/DanceShopPopup/Heading";
		env.Play("click DanceShopScene/DanceShopPopup/CloseButton", "click MapScene/DanceShopButton", "frames 30");
		Assert.Equal("Learn a new dance and win its dress!", GameObject.Find(heading).GetComponent<Text>().text);
		// The locked Jive's card shows its fame map panel and no exclamation; an owned card shows no fame map panel.
		const string fameMap = "lockedPanel/unlockOnFameMapPanel";
		DanceShopSelect[] cards = Object.FindObjectsOfType<DanceShopSelect>();
		DanceShopSelect jive = cards.Single(c => c.CachedSetting.DanceType == DanceScript.DanceType.Jive);
		// The locked Jive's card names the fans still needed, shows its fame map panel and shows
		// no exclamation.
		Assert.Equal("Win 5000 more fans to unlock this dance", jive.transform.Find(fameMap + "/UnlockText").GetComponent<Text>().text);
		Assert.True(Shows(jive, fameMap));
		Assert.False(Shows(jive, "exclamation"));
		Assert.False(Shows(cards.Single(c => c.CachedSetting.DanceType == DanceScript.DanceType.Quickstep), fameMap));

		// The server's fame reward at 5000 fans gives the Jive's first move: the fame map's step shows its logo.
		env.Play("click DanceShopScene/DanceShopPopup/CloseButton", "tap DevDebugFunctions.AddFans 5100", "frames 120", "click MapScene/FameMapButton", "frames 30");
		Assert.True(Object.FindObjectOfType<PlayerInventory>().HasAnyOf("MOVECARDJV1"));
		Assert.Equal("Jive", Object.FindObjectsOfType<FameMapStep>().Select(st => st.transform.Find("Logo")).Single(l => l.gameObject.activeSelf).GetComponent<Image>().sprite.name);
		// The shop's scene loaded again (back from the wardrobe) shows the map's badge; the shop's opening tells of the dance and hides it.
		env.Play("click MapScene/FameMapPopup/CloseButton", "tap SwitchManagedScene.SwitchTo WardrobeScene", "scene WardrobeScene", "frames 30",
			"tap WardrobeContentPopulator.CloseWardrobe", "scene MapScene", "frames 30");
		Assert.NotNull(GameObject.Find("MapScene/DanceShopButton/NewDance"));
		env.Play("click MapScene/DanceShopButton", "frames 30");
		// The first opening after the unlock shows the special heading and hides the badge; the
		// next opening goes back to the normal heading.
		Assert.Equal("Every dance of the map is yours!", GameObject.Find(heading).GetComponent<Text>().text);
		// The re-sorted cards, the Jive's reused by another dance, show no fame map panel.
		Assert.All(Object.FindObjectsOfType<DanceShopSelect>(), c => Assert.False(Shows(c, fameMap)));
		Assert.Null(GameObject.Find("MapScene/DanceShopButton/NewDance"));
		env.Play("click DanceShopScene/DanceShopPopup/CloseButton", "click MapScene/DanceShopButton", "frames 30");
		Assert.Equal("Learn a new dance and win its dress!", GameObject.Find(heading).GetComponent<Text>().text);
	}

	[Fact]
	public void A_dance_bought_with_gems_sets_its_training_objectives_and_frees_the_profile_for_the_next_purchase()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		env.Play(s_charlestonBought);

		// The purchase sets the single-move training objectives to the Charleston.
		Assert.Equal(DanceScript.DanceType.Charleston, Object.FindObjectOfType<Match3Objectives>().m_objectiveLists[GameManager.CoreLoopTypeEnum.SingleMoveTraining].m_danceType);
		env.Play("tap BuyEnergyRenderer.checkCurrency", "frames 60");
		// The purchase leaves 70 gems; a refill at 20 then brings them to 50, which shows the
		// profile accepts this next purchase.
		Assert.Equal(50, ServerGems(env));
	}

	[Fact]
	public void The_charleston_unlock_triggers_its_offer_which_the_shop_shows_and_billing_refuses()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		env.Play(s_charlestonBought);
		Assert.Null(GameObject.Find("MapScene/OfferButton"));
		// The free bag opened and closed: the close checks the unlock rewards.
		env.Play("tap GachaTrigger.Trigger", "frames 100", "tap GalvodorApiGacha.OnClickNext", "frames 5", "tap GalvodorApiGacha.OnClickNext", "frames 30", "click MapScene/Gacha/OpenTheBox/Results/RetryButton", "frames 5");

		lock (env.Server.Sync)
			Assert.Equal("charleston_unlock", (string)env.Server.Profiles.Values.Single().Kv["TriggeredOffers"][0]["TriggerId"]);
		env.Play("click MapScene/OfferButton", "frames 5");
		Assert.Equal("Charleston offer", GameObject.Find("ShopScene/Shop/ShopCanvas/OfferShopPanel/Title").GetComponent<Text>().text);
		Assert.Equal("x2", GameObject.Find("ShopScene/Shop/ShopCanvas/OfferShopPanel/SecondRow/OfferItemIcon(Clone)/Multiplier").GetComponent<Text>().text);
		// The countdown starts at about a day, so either form is accepted depending on how the
		// time rounds.
		Assert.Matches("^(1d|23h)", GameObject.Find("ShopScene/Shop/ShopCanvas/OfferShopPanel/Countdown").GetComponent<Text>().text);
		DeltaDNA.DDNA.Instance.RecordedEvents.Clear();

		env.Play("click ShopScene/Shop/ShopCanvas/OfferShopPanel/BuyButton", "frames 30");
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "iapFailed" && (string)e.Parameters["productID"] == "offer_charleston");
		// The refused billing leaves the 70 gems and keeps the offer's single trigger active.
		Assert.Equal(70, ServerGems(env));
		Assert.Single(OfferTriggerManager.Instance.GetActiveTriggers());
	}

	[Fact]
	public void The_charleston_offer_survives_a_trip_to_the_wardrobe_and_back()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		env.Play(s_charlestonBought);
		// The map's transition in checks the unlock rewards, with the offers loaded once for every scene.
		env.Play("tap SwitchManagedScene.SwitchTo WardrobeScene", "scene WardrobeScene", "frames 30", "tap WardrobeContentPopulator.CloseWardrobe", "scene MapScene", "frames 60");

		lock (env.Server.Sync)
			Assert.Equal("charleston_unlock", (string)env.Server.Profiles.Values.Single().Kv["TriggeredOffers"][0]["TriggerId"]);
		env.Play("click MapScene/OfferButton", "frames 5");
		Assert.Equal("Charleston offer", GameObject.Find("ShopScene/Shop/ShopCanvas/OfferShopPanel/Title").GetComponent<Text>().text);
	}

	[Fact]
	public void The_exclusive_is_bought_with_gems_revealed_and_worn_by_the_player()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		Assert.Equal("50", GameObject.Find("MapScene/Exclusives/ExclusivesButton/Remaining/Count").GetComponent<Text>().text);

		// At 40, under the server's threshold, the buy confirmation shows no text or button and pays by itself.
		env.Play("tap DevOptionsMenu.CloseDevMenu", "click MapScene/Exclusives/ExclusivesButton", "click MapScene/Exclusives/ExclusivesPanel/BuyButton");
		const string confirmation = "MapScene/Shop/PurchasePanels/BuyConfirmationPanel";
		Assert.NotNull(GameObject.Find(confirmation));
		Assert.All(new[] { "/Text", "/BuyButton", "/CancelButton" }, part => Assert.Null(GameObject.Find(confirmation + part)));
		env.Play("frames 100");

		// 100 - 40 = 60 gems remain, and the amulet is owned on the server and locally, and worn
		// by the female character.
		Assert.Equal(60, ServerGems(env));
		lock (env.Server.Sync)
			Assert.Equal(1, env.Server.Profiles.Values.Single().Inventory["AMULET9"]);
		Assert.Equal(1, Object.FindObjectOfType<PlayerInventory>().GetQuantityOf("AMULET9"));
		Assert.Equal("AMULET9", GameObject.Find("MapScene/Couple/Female").GetComponent<CharacterCustomisation>().m_currentCharacterInfo.amuletId);
		Assert.Equal("AMULET9", Object.FindObjectOfType<PlayerProfile>().FemaleCharacter.amuletId);
		// The remaining count of exclusives drops by one, from 50 to 49.
		Assert.Equal("49", GameObject.Find("MapScene/Exclusives/ExclusivesButton/Remaining/Count").GetComponent<Text>().text);
	}

	[Fact]
	public void The_vip_trial_is_free_and_swaps_the_free_bag_for_the_vips_with_its_timer_then_vip_costs_more_gems_than_the_player_has_and_opens_again_after_a_cancel()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);

		// The trial leaves the 100 gems untouched, records VIPPurchased as 1 and swaps the free
		// bag for the VIP bag.
		env.Play("tap DevOptionsMenu.CloseDevMenu", "click MapScene/VIP/VIPBar/NotVIP", "click MapScene/VIP/VIPPanel/BuyButton", "frames 30");

		lock (env.Server.Sync)
			Assert.Equal(1, (int)env.Server.Profiles.Values.Single().Kv["VIPPurchased"]);
		Assert.Equal(100, ServerGems(env));
		// The trial lasts three days, so the time left reads just under or exactly 3d depending on
		// rounding.
		Assert.Matches("^(2d 23h|3d 00h)$", GameObject.Find("MapScene/VIP/VIPBar/IsVIP/TimeLeft").GetComponent<Text>().text);
		Assert.Null(GameObject.Find("MapScene/Gacha/GachaPick/FreeBag"));
		// The VIP's free bag: a rare amulet.
		env.Play("click MapScene/Gacha/GachaPick/VIPBag/Button", "frames 100");
		lock (env.Server.Sync)
			Assert.Contains(env.Server.Profiles.Values.Single().Inventory.Keys, id => id.StartsWith("AMULET"));
		// Its timer counts down to the next free bag, and its button is locked till then.
		Assert.StartsWith("03:59:", GameObject.Find("MapScene/Gacha/GachaPick/VIPBag/Timer").GetComponent<Text>().text);
		Assert.False(GameObject.Find("MapScene/Gacha/GachaPick/VIPBag/Button").GetComponent<Button>().interactable);

		env.Play("click MapScene/VIP/VIPBar/IsVIP", "click MapScene/VIP/VIPPanel/BuyButton", "frames 5");
		// Full VIP costs 300 against 100 gems, so the not-enough panel opens and nothing is
		// charged.
		Assert.Equal("300", GameObject.Find("MapScene/VIP/VIPPanel/Cost").GetComponent<Text>().text);
		Assert.NotNull(GameObject.Find("MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel"));
		Assert.Equal(100, ServerGems(env));
		// After a cancel the same button opens the not-enough panel again rather than staying
		// dismissed.
		env.Play("click MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel/CancelButton", "click MapScene/VIP/VIPPanel/BuyButton", "frames 5");
		Assert.NotNull(GameObject.Find("MapScene/Shop/PurchasePanels/NotEnoughCurrencyPanel"));
	}

	[Fact]
	public void No_advert_is_ever_ready_so_the_watch_ad_option_starts_hidden_none_is_shown_and_the_offer_wall_hides()
	{
		using var env = new GameEnvironment();
		env.Play(s_toMap);
		Assert.Null(GameObject.Find("MapScene/Gacha/GachaPick/AdvertBag/WatchAd"));
		// The terms' popup accepted: its continue starts the adverts.
		env.Play("tap DevOptionsMenu.CloseDevMenu", "tap GDPRFlow.GDPRAcceptCurrentTOS", "tap GDPRFlow.GDPRInvokeContinueEvents", "frames 10");
		DeltaDNA.DDNA.Instance.RecordedEvents.Clear();

		// The advert is asked for directly on the hidden WatchAd object, since no advert is ever
		// ready to show its button.
		GameObject.Find("MapScene/Gacha/GachaPick/AdvertBag").transform.Find("WatchAd").GetComponent<GalvodorAdvertManagerCaller>().ShowAd();
		env.Play("frames 10", "tap AdvertRenderer.CheckRenderer");

		// No advert event is recorded and no amulet is granted, because no advert is shown.
		Assert.DoesNotContain(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name.StartsWith("advert"));
		lock (env.Server.Sync)
			Assert.Empty(env.Server.Profiles.Values.Single().Inventory.Keys.Where(id => id.StartsWith("AMULET")));
		Assert.IsType<GalvodorAdvertManager>(AdvertManager<GalvodorAdvertManagerContext>.Instance);
		Assert.Null(GameObject.Find("MapScene/Gacha/GachaPick/AdvertBag/WatchAd"));
		Assert.False(OfferWall.Instance.IsOfferWallReady());
		Assert.Null(GameObject.Find("MapScene/OfferWallRewards/OfferWallButton"));
	}

	[Fact]
	public void A_gem_pack_the_test_paid_for_is_credited_by_the_server()
	{
		using var env = new GameEnvironment();
		env.Server.Config.StartingHardCurrency = 10;
		env.Play(s_toMap);
		env.Play("tap BuyEnergyRenderer.checkCurrency", "frames 5");

		UnityEngine.Purchasing.StandInStore.CompleteNextPurchaseForTest("{\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"s\\\"}\"}", "t1");
		lock (env.Server.Sync)
			env.Server.PaidTransactions.Add("t1");
		env.Play("tap PurchasePanelsHelper.GetNow", "frames 60");

		// 10 starting gems plus the credited 500 pack give 510 on the server and locally, and the
		// store confirms the pack's transaction.
		Assert.Equal(510, ServerGems(env));
		Assert.Equal(510, Object.FindObjectOfType<PlayerProfile>().HardCurrency);
		Assert.Contains("gems_pack_1", UnityEngine.Purchasing.StandInStore.Confirmed);
	}
}
