/*
 * Exercises the map's options and related features through GameEnvironment, checking both the game
 * objects on screen and the test server's state under its Sync lock. The tests cover the language
 * switch, the Google Play sign-in and naming, including the profanity, same-name and gem-cost
 * paths. They also cover the privacy page with its deletion cancel, code redemption, localized
 * texts, audio events and music sync, device quality selection, the pause menu and the first
 * gender choice. Tests that change process-wide state, the language or a static audio callback,
 * undo it in finally so that later tests start from defaults.
 */
using System.Linq;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void The_map_options_menu_opens_switches_the_language_and_closes()
	{
		using var env = new GameEnvironment();
		// The language switch outlives the environment, so the finally resets it even when an
		// assert fails.
		try
		{
			env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
				"tap OpenOptionsWindow.OpenOptionsWindowAction", "tap SetLanguage.ApplyLanguage");

			Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
			Assert.Equal("Paramètres", GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/Title").GetComponent<Text>().text);
			env.Play("tap OptionsMenuScript.CloseOptionsMenuAction");
			// Closing destroys the menu object rather than hiding it, which is why Find returns
			// null.
			Assert.Null(GameObject.Find("MapScene/OptionsCanvas/OptionsMenu"));
		}
		finally
		{
			LocalizationManager.ResetLanguage();
		}
	}

	[Fact]
	public void The_google_play_button_tries_the_sign_in_and_shows_the_player_signed_out()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap OpenOptionsWindow.OpenOptionsWindowAction", "tap GooglePlayOptionsMenu.OnClick");
		// The platform is active but the sign-in does not succeed, so the button keeps offering to
		// sign in.
		Assert.IsType<GooglePlayGames.PlayGamesPlatform>(Social.Active);
		Assert.False(Social.localUser.authenticated);
		Assert.Equal("Sign in", GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/GooglePlayButton").GetComponent<Text>().text);
	}

	[Fact]
	public void A_profane_name_is_refused_and_a_good_one_is_saved_on_the_server()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap InputField.set_text Damnation", "tap PlayerNameScript.ButtonSubmitName");
		// The profane name leaves the overlay up with its error showing, and nothing reaches the
		// server.
		Assert.True(GameObject.Find("MapScene/PlayerNameCanvas/NameOverlay/NotAllowedError").activeSelf);

		env.Play("tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName");
		// The name event is recorded only after the submit completes, so the wait polls the
		// recorded events before reading the event's name parameter and the server's playerName.
		Assert.True(EngineLoop.RunUntil(() => DeltaDNA.DDNA.Instance.RecordedEvents.Any(e => e.Name == "nameCharacter"), 300));
		Assert.Equal("Bella", DeltaDNA.DDNA.Instance.RecordedEvents.Single(e => e.Name == "nameCharacter").Parameters["name"]);
		lock (env.Server.Sync)
			Assert.Equal("Bella", (string)env.Server.Profiles.Values.Single().Info["playerName"]);
		Assert.Equal("Bella", GameObject.Find("MapScene/PlayerNameCanvas/PlayerName").GetComponent<Text>().text);
		Assert.Null(GameObject.Find("MapScene/PlayerNameCanvas/NameOverlay"));
	}

	[Fact]
	public void A_rename_is_paid_from_the_gems_and_refused_when_short()
	{
		using var env = new GameEnvironment();
		// Starting with 300 gems leaves enough for one rename at 200 and then 100, which is short
		// of a second.
		env.Server.Config.StartingHardCurrency = 300;
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "frames 30",
			"click MapScene/PlayerNameCanvas/GenderPopup/MaleButton", "tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName");
		Assert.True(EngineLoop.RunUntil(() => DeltaDNA.DDNA.Instance.RecordedEvents.Any(e => e.Name == "nameCharacter"), 300));

		// The shown name reopens the panel; the second name costs the server's renameCost (200).
		env.Play("click MapScene/PlayerNameCanvas/PlayerName", "tap InputField.set_text Rosa", "tap PlayerNameScript.ButtonSubmitName");
		// The rename costs 200 of the starting 300, so the server is left with 100 gems once it
		// holds the new name.
		Assert.True(EngineLoop.RunUntil(() => { lock (env.Server.Sync) return (string)env.Server.Profiles.Values.Single().Info["playerName"] == "Rosa"; }, 300));
		lock (env.Server.Sync)
			Assert.Equal(100, env.Server.Profiles.Values.Single().HardCurrency);
		// With no other gender chosen on the panel, the male player keeps his partner.
		Assert.Equal("ALIANA", PlayerProfile.Instance.PartnerCharacterID);

		// The same name, in any case, is refused for nothing.
		env.Play("click MapScene/PlayerNameCanvas/PlayerName", "tap InputField.set_text rOSA", "tap PlayerNameScript.ButtonSubmitName", "frames 5");
		// The same-name check ignores case, since "rOSA" is refused, and charges nothing; the last
		// assert still reads 100 gems.
		Assert.Equal("That is your name already", GameObject.Find("MapScene/PlayerNameCanvas/NameOverlay/SameNameError").GetComponent<Text>().text);

		// Short of gems, the not-enough panel offers the gem pack, which its cancel names.
		env.Play("tap InputField.set_text Lina", "tap PlayerNameScript.ButtonSubmitName", "frames 5");
		// With 100 gems against a 200 rename, the not-enough panel opens on the 500 gem pack, and
		// its cancel reports that pack in the insufficientFundsExit event.
		Assert.Equal("500", GameObject.Find("MapScene/PlayerNameCanvas/PurchasePanels/NotEnoughCurrencyPanel/BuyGemsPanel/BuyGemsButton/Quantity").GetComponent<Text>().text);
		env.Play("click MapScene/PlayerNameCanvas/PurchasePanels/NotEnoughCurrencyPanel/CancelButton");
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "insufficientFundsExit" && (string)e.Parameters["pack_offered"] == "500");
		lock (env.Server.Sync)
		{
			// Neither the refused same name nor the cancelled rename changed the server: the name
			// stays Rosa and the gems stay 100.
			Assert.Equal("Rosa", (string)env.Server.Profiles.Values.Single().Info["playerName"]);
			Assert.Equal(100, env.Server.Profiles.Values.Single().HardCurrency);
		}
	}

	[Fact]
	public void The_privacy_page_opens_with_the_token_and_a_deletion_asked_for_there_offers_its_cancel_on_return()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap OpenOptionsWindow.OpenOptionsWindowAction", "click MapScene/OptionsCanvas/OptionsMenu/PrivacyButton");
		string token = null;
		// The token appears on the server only once the privacy button's request has been handled,
		// so it is polled and captured inside the lock.
		Assert.True(EngineLoop.RunUntil(() => { lock (env.Server.Sync) return (token = env.Server.Profiles.Values.Single().GdprToken) != null; }, 300));
		// The player asks for the deletion on the page.
		using (var browser = new System.Net.Http.HttpClient())
			Assert.True(browser.PostAsync(env.Server.BaseUrl + "/privacy/" + token + "/delete", null).Result.IsSuccessStatusCode);

		// Back in the game, the options are open again and the deletion's cancel is offered, the dimmer up.
		Assert.True(EngineLoop.RunUntil(() => NativePopup.NativePopupOpen, 900));
		Assert.True(GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/GdprDimmer").activeSelf);
		// The native dialog gets the cancel popup's texts, the deletion's date in the body.
		object[] dialog = AndroidJavaObject.StaticCalls.Last(c => c.Key.EndsWith(".ShowDialogPopup")).Value;
		Assert.Equal("Account deletion", dialog[1]);
		Assert.StartsWith("Your data will be deleted on ", (string)dialog[2]);
		Assert.Equal(new object[] { "Cancel the deletion", "Keep it" }, dialog.Skip(3));
		// The result is fed straight into the popup's handler; this choice leads to the cancel
		// request found in the server log below.
		GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/GDPRFlow/CancelDeletion").GetComponent<NativePopup>().OnNativePopupResult("1");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/GdprDimmer") == null, 300));
		lock (env.Server.Sync)
		{
			// A cancelled deletion clears GdprDeletion on the server, and the log shows the cancel
			// endpoint answered 200.
			Assert.Null(env.Server.Profiles.Values.Single().GdprDeletion);
			Assert.Contains("POST /gdpr/delete/cancel 200", env.Server.RequestLog);
		}
	}

	[Fact]
	public void A_code_is_redeemed_once_and_refused_the_second_time()
	{
		using var env = new GameEnvironment();
		const string panel = "MapScene/OptionsCanvas/OptionsMenu/RedeemCode/";
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName", "tap OpenOptionsWindow.OpenOptionsWindowAction");
		int gems = PlayerProfile.Instance.HardCurrency;

		// The first redemption adds the code's 50 gems to the count taken just before it.
		env.Play("tap InputField.set_text WELCOME50", "tap RedeemCode.StartRedeemCode");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(panel + "RedeemSuccess") != null, 300));
		Assert.Equal(gems + 50, PlayerProfile.Instance.HardCurrency);

		// The same code again is only sent once the field has changed.
		env.Play("tap InputField.set_text NOPE", "tap RedeemCode.StartRedeemCode");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(panel + "RedeemInvalid") != null, 300));
		env.Play("tap InputField.set_text WELCOME50", "tap RedeemCode.StartRedeemCode");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(panel + "RedeemUsed") != null, 300));
		Assert.Equal(gems + 50, PlayerProfile.Instance.HardCurrency);
		// The last redeemCode event for the used code carries 3 as its reason parameter.
		Assert.Equal(3, DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => e.Name == "redeemCode").Parameters["reason"]);
	}

	[Fact]
	public void The_switched_language_fills_the_tagged_and_dynamic_texts()
	{
		using var env = new GameEnvironment();
		try
		{
			env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
				"tap OpenOptionsWindow.OpenOptionsWindowAction", "tap SetLanguage.ApplyLanguage");
			// The daily challenges' terms.
			env.Play("tap DailyChallengePopupHelper.Open");
			Assert.Equal("Réussis tous les défis du jour", GameObject.Find("MapScene/DailyChallenges/Panel/Popup/AllChallenges/ReferenceCell(Clone)/Challenge").GetComponent<Text>().text);
			env.Play("tap DailyChallengePopupHelper.Close");
			// The dance shop opened again after its tutorial; its heading typed out.
			env.Play(ShopTests.DanceShopTutorial);
			// The shop is closed and opened again after its tutorial so that the heading shows its
			// normal term rather than the tutorial line.
			env.Play("click DanceShopScene/DanceShopPopup/CloseButton", "click MapScene/DanceShopButton", "frames 30");

			// The I2 Localize term with its cost tag from the name script's callback, and the dance shop's DynamicLocalize heading.
			Assert.Equal("Un nouveau nom coûte 200 gemmes", GameObject.Find("MapScene/PlayerNameCanvas/NameOverlay/Cost").GetComponent<Text>().text);
			Assert.Equal("Apprends une nouvelle danse et gagne sa robe !", GameObject.Find("DanceShopScene/DanceShopPopup/Heading").GetComponent<Text>().text);

			// The purchase of a dance changes the heading's term; the stats screen's title and the Jive's moves.
			env.Play(ShopTests.CharlestonCard, "tap DanceShopManager.DiamondPurchase 30", ShopTests.DanceShopBuy);
			// (the heading is hidden while the dance unlocks)
			Assert.True(EngineLoop.RunUntil(() => GameObject.Find("DanceShopScene/DanceShopPopup/Heading")?.GetComponent<Text>().text == "Danse débloquée ! Profite de tes nouveaux pas.", 300));
			env.Play("tap DanceShopManager.CloseDanceShop", "click MapScene/RedRoom/StatsButton");
			Assert.Equal("Talents de danse", GameObject.Find("MapScene/StatsScreen/Title").GetComponent<Text>().text);
			// The index selects the third dance card among same-named clones; its move list is
			// read from the first move card.
			env.Play("click MapScene/StatsScreen/Cards/DanceCard(Clone)[2]");
			Assert.Equal("Pas de base du jive", GameObject.Find("MapScene/StatsScreen/Cards/MoveCard(Clone)/Name").GetComponent<Text>().text);
		}
		finally
		{
			LocalizationManager.ResetLanguage();
		}
	}

	[Fact]
	public void A_dance_card_click_posts_its_sound_to_the_audio_engine()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene");
		env.Play(ShopTests.DanceShopTutorial);
		AkSoundEngine.PostedEvents.Clear();

		env.Play(ShopTests.CharlestonCard);
		Assert.Equal("ui_ECL_button_generic", AkSoundEngine.PostedEvents.First());
	}

	[Fact]
	public void A_training_round_posts_its_music_whose_sync_callbacks_reach_the_listener_and_the_lights()
	{
		using var env = new GameEnvironment();
		int bars = 0;
		// The listener's event is static, so the handler is removed in finally, or it would keep
		// counting in later tests.
		System.Action<object, object> onBar = (cookie, info) => bars++;
		BRIBERO.Sound.MusicCallbackListener.OnMusicSyncBar += onBar;
		try
		{
			env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene");
			// The audio engine reports states as short ids, so the expected value is computed from
			// the state name with the same generator.
			Assert.Equal(AkUtilities.ShortIDGenerator.Compute("Menu"), GameState());
			AkSoundEngine.PostedEvents.Clear();
			env.Play("tap DevDebugFunctions.LoadTrainingScene", "scene Match3SceneTraining");

			Assert.Contains(AkSoundEngine.PostedEvents, e => e.StartsWith("Match3Start_"));
			Assert.Equal(AkUtilities.ShortIDGenerator.Compute("Train"), GameState());
			// At least two bar callbacks show that the music's sync callbacks keep arriving, not
			// just a single one.
			Assert.True(EngineLoop.RunUntil(() => bars >= 2, 300));
			Assert.Equal(120f, Object.FindObjectOfType<LightDirector>().m_musicBPM);
		}
		finally
		{
			BRIBERO.Sound.MusicCallbackListener.OnMusicSyncBar -= onBar;
		}

		// Reads the GameState group's current state id for the two comparisons above.
		static uint GameState()
		{
			AkSoundEngine.GetState("GameState", out uint state);
			return state;
		}
	}

	[Fact]
	public void Leaving_the_splash_scene_sets_the_quality_of_the_devices_own_entry()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive");

		// The server has no reports for this device, so its android.os.Build manufacturer's entry (medium) is taken.
		lock (env.Server.Sync)
			Assert.Contains(env.Server.RequestLog, line => line.StartsWith("GET /qualitysettings/"));
		Assert.Equal("Medium", DeviceScaling.ms_qualityName);
		Assert.Equal("Medium", QualitySettings.names[QualitySettings.GetQualityLevel()]);
		Assert.Equal(1, PlayerPrefs.GetInt("QualityLevelSet"));
		// The saved QualityLevel is one above the engine's index, so a saved 0 can mean nothing
		// was stored.
		Assert.Equal(QualitySettings.GetQualityLevel() + 1, PlayerPrefs.GetInt("QualityLevel"));

		// A later start reads the saved level back, and applies the same.
		QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
		env.Restart();
		env.Play("scene Match3SceneLive");
		Assert.Equal("Medium", QualitySettings.names[QualitySettings.GetQualityLevel()]);
	}

	[Fact]
	public void The_servers_average_for_the_device_comes_before_its_own_entry()
	{
		using var env = new GameEnvironment();
		lock (env.Server.Sync)
			env.Server.QualityReports[DeviceScaling.GetQualityDeviceID()] = new JObject { ["qualityLevel"] = 6, ["clothQuality"] = 6, ["reportCount"] = 2 };
		env.Play("scene Match3SceneLive");

		// An average of 3 is the table's and the engine's fourth level (High); the cloth quality is the average too.
		Assert.Equal("High", QualitySettings.names[QualitySettings.GetQualityLevel()]);
		Assert.Equal(3, PlayerPrefs.GetInt("ClothSimQuality"));
	}

	[Fact]
	public void The_rounds_pause_menu_stops_time_and_the_audio_and_its_resume_button_restores_them()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "frames 30");
		float timeScale = Time.timeScale;
		AkSoundEngine.PostedEvents.Clear();

		env.Play("tap CoreTopPanelScript.PauseButtonPressed");
		Assert.Equal("Paused", GameObject.Find("Match3SceneLive/PauseMenu/Title").GetComponent<Text>().text);
		// Pausing sets the time scale to zero; resuming restores the value recorded before the
		// pause.
		Assert.Equal(0f, Time.timeScale);
		env.Play("click Match3SceneLive/PauseMenu/ResumeButton");
		Assert.Null(GameObject.Find("Match3SceneLive/PauseMenu"));
		Assert.Equal(timeScale, Time.timeScale);
		// Only the events containing Pause are kept, and they must be exactly one pause followed
		// by one unpause.
		Assert.Equal(new[] { "Pause_Audio", "UnPause_Audio" }, AkSoundEngine.PostedEvents.Where(e => e.Contains("Pause")));
	}

	[Fact]
	public void The_first_gender_choice_sets_the_partner_and_is_kept_on_the_server()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "frames 30",
			"click MapScene/PlayerNameCanvas/GenderPopup/MaleButton");

		Assert.Null(GameObject.Find("MapScene/PlayerNameCanvas/GenderPopup"));
		Assert.Equal("ALIANA", PlayerProfile.Instance.PartnerCharacterID);
		Assert.Equal("MALE", DeltaDNA.DDNA.Instance.RecordedEvents.Single(e => e.Name == "genderCharacter").Parameters["gender"]);
		// The GenderSet flag reaches the server after the click, so it is polled under the lock; a
		// missing key casts to null and keeps the loop going.
		Assert.True(EngineLoop.RunUntil(() => { lock (env.Server.Sync) return (bool?)env.Server.Profiles.Values.Single().Kv["GenderSet"] == true; }, 300));
	}
}
