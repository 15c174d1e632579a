// The map scene: its package and the scene switcher that its buttons call, and the map's features:
// the leaderboard button and results, the shop, the gacha, the daily features (MapFeatures).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MapSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		SwitchManagedScene switcher = Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");

		OptionsMenuBuilder.Build(package.gameObject);
		OptionsMenuBuilder.BuildPlayerName(package.gameObject);
		ProDilemmaMap.Add(package.gameObject);
		MapSocialFeedBuilder.Build(package.gameObject);

		// ---- Leaderboard: the button that shows the player's weekly rank and opens the board ----
		LeaderboardButtonUpdater leaderboardButton = Placeholders.Child<LeaderboardButtonUpdater>(package.gameObject, "LeaderboardButtonUpdater");
		GameObject leaderboardButtonUI = Placeholders.Child(leaderboardButton.gameObject, "LeaderboardButton");
		Button button = leaderboardButtonUI.AddComponent<Button>();
		Placeholders.Wire(button.onClick, switcher, "SetLeaderboardNeedsBackButton", true);
		Placeholders.Wire(button.onClick, switcher, "SetLeaderboard", true);
		Placeholders.Set(leaderboardButton, "overallButtonUI", leaderboardButtonUI);
		Placeholders.Set(leaderboardButton, "positionText", Placeholders.Child<Text>(leaderboardButtonUI, "Position"));
		Placeholders.Set(leaderboardButton, "button", button);

		// The red room's status: on the map's transition in it harvests an ended week and opens the
		// week's results popup, whose continue button opens the board's end-of-week showing.
		SetRedroomStatus status = Placeholders.Child<SetRedroomStatus>(package.gameObject, "RedroomStatus");
		status.m_proDancer = Placeholders.Child(status.gameObject, "ProDancer");
		status.m_normalBackdrop = Placeholders.Child(status.gameObject, "NormalBackdrop");
		status.m_liveBackdrop = Placeholders.Child(status.gameObject, "LiveBackdrop");
		status.m_ftueBackdrop = Placeholders.Child(status.gameObject, "FtueBackdrop");
		Placeholders.Set(status, "m_rateGameScript", new UnityEvent());
		var transitionIn = new UnityEvent();
		Placeholders.Wire(transitionIn, status, "SetupBackdrop");
		Placeholders.Wire(transitionIn, status, "SetupStatus");
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		MapMusic.Add(package.gameObject, transitionIn);
		Placeholders.Child<EventSystem>(package.gameObject, "EventSystem");

		LeaderboardsResultManager results = Placeholders.Child<LeaderboardsResultManager>(package.gameObject, "LeaderboardsResultManager");
		GameObject resultCanvas = Placeholders.Child(results.gameObject, "ResultCanvas");
		resultCanvas.AddComponent<Canvas>();
		resultCanvas.SetActive(false);
		Placeholders.Set(results, "m_resultCanvasObj", resultCanvas);
		GameObject weekly = Placeholders.Child(resultCanvas, "WeeklyResults");
		Placeholders.Set(results, "m_weeklyLeaderboardsResults", weekly);
		foreach (string popup in new[] { "m_legacyResultPopup", "m_ultimateResultPopup", "m_resultPopup", "m_newLeaguePopup", "m_newSeriesPopup", "m_lastWeekWonScreenshotPopup" })
		{
			GameObject go = Placeholders.Child(weekly, char.ToUpper(popup[2]) + popup.Substring(3));
			go.SetActive(false);
			Placeholders.Set(results, popup, go);
		}
		GameObject resultPopup = weekly.transform.Find("ResultPopup").gameObject;
		Placeholders.Set(results, "m_lastWeekWonScreenshotPopupImage", Placeholders.Child<RawImage>(weekly.transform.Find("LastWeekWonScreenshotPopup").gameObject, "Image"));
		LeaderboardsTierResultDisplay resultDisplay = Placeholders.Child<LeaderboardsTierResultDisplay>(resultPopup, "Result");
		Placeholders.Set(resultDisplay, "m_positionTextPrefix", Placeholders.Child<Text>(resultDisplay.gameObject, "PositionPrefix"));
		Placeholders.Set(resultDisplay, "m_positionText", Placeholders.Child<Text>(resultDisplay.gameObject, "Position"));
		Placeholders.Set(resultDisplay, "m_positionTextSuffix", Placeholders.Child<Text>(resultDisplay.gameObject, "PositionSuffix"));
		Placeholders.Set(resultDisplay, "m_nameLocalization", LeaderboardsSceneBuilder.TierName(resultDisplay.gameObject, resultDisplay, "I2WeekName"));
		Placeholders.Set(results, "m_resultDisplay", resultDisplay);
		LeaderboardsTierUpDisplay tierUp = Placeholders.Child<LeaderboardsTierUpDisplay>(resultPopup, "TierUp");
		Placeholders.Set(tierUp, "m_nameLocalization", LeaderboardsSceneBuilder.TierName(tierUp.gameObject, tierUp, "I2WeekName"));
		Placeholders.Set(results, "m_tierUpDisplay", tierUp);
		Placeholders.Set(results, "m_bodyText", Placeholders.Child<Text>(resultPopup, "Body"));
		Placeholders.Set(results, "m_bodyLocalizationTags", resultPopup.AddComponent<I2Tags>());
		Placeholders.Set(results, "m_headerLocalizationTags", weekly.AddComponent<I2Tags>());
		Placeholders.Set(results, "m_screenshotScene", "");
		Button resultContinue = Placeholders.Child<Button>(resultPopup, "ContinueButton");
		Placeholders.Wire(resultContinue.onClick, results, "OnClickListenerOpenLeaderboard");
		Placeholders.Set(results, "m_resultContinueButton", resultContinue);
		var openLeaderboard = new UnityEvent();
		Placeholders.Wire(openLeaderboard, switcher, "SetLeaderboard", true);
		Placeholders.Set(results, "m_openLeaderboardEvent", openLeaderboard);
		Placeholders.Set(results, "m_openGachaEvent", new UnityEvent());
		// ---- end of leaderboard ----

		// The dance shop's scene loads beside the map.
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = "DanceShopScene", m_priority = ScenePackage.PriorityType.RequiredByCurrent } };
		// Its button on the map, with the new-dance badge: player/Scenes/MapDanceShop.cs.
		MapDanceShop.Add(package.gameObject, transitionIn);
		BuildShop(package.gameObject);
		// The objective lists of the training, rehearsal and show (the costume designer reads them): ObjectiveFunctions ensures them on Start,
		// from the dance tables the map holds, as a round's scene holds them (a dance bought in the shop beside the map chooses from them too).
		Match3SceneBuilder.BuildLevelTables(package.gameObject);
		Placeholders.Child<ObjectiveFunctions>(package.gameObject, "ObjectiveFunctions");
		// The red room's respin and costume designer: player/Scenes/MapRedRoom.cs.
		MapRedRoomBuilder.Build(package.gameObject);
		// The map's part of the tutorial: player/Scenes/TutorialFirstSteps.cs.
		TutorialFirstSteps.Map(package.gameObject, switcher);
		// The tutorial's middle part: player/Scenes/TutorialRehearsal.cs.
		TutorialRehearsal.AddToMap(package.gameObject);
		// The map's daily features: built by MapFeatures below.
		MapFeatures(package.gameObject);
		// The tutorial's last part: player/Scenes/TutorialEnd.cs.
		TutorialEnd.AddToMap(package.gameObject);
		Placeholders.Finish(scene);
	}

	// ---- The map's daily features: popup queue, network error popup, top bar (gems, energy), daily login and rewards,
	// daily challenges, the mid-week event, what's new, stats, fame map, local notifications ----
	static void MapFeatures(GameObject map)
	{
		// One popup at a time: the higher priority shows, the others wait.
		Placeholders.Child<PopupManager>(map, "PopupManager");
		// A request that got no answer: the error popup, whose button tries again.
		InternetErrorPopupManager internetError = Placeholders.Child<InternetErrorPopupManager>(map, "InternetError");
		GameObject errorCanvas = Placeholders.Child(internetError.gameObject, "ErrorCanvas");
		Button retry = Placeholders.Child<Button>(errorCanvas, "RetryButton");
		Placeholders.Wire(retry.onClick, internetError, "Retry");
		Placeholders.Wire(retry.onClick, errorCanvas, "SetActive", false);
		errorCanvas.SetActive(false);
		Placeholders.Set(internetError, "m_errorCanvas", errorCanvas);
		GameObject topBar = Placeholders.Child(map, "TopBar");
		Placeholders.Child<Text>(topBar, "Gems").gameObject.AddComponent<CashTextUpdater>();
		EnergyRenderer energy = Placeholders.Child<EnergyRenderer>(topBar, "Energy");
		energy.m_energyText = Placeholders.Child<Text>(energy.gameObject, "Value");
		energy.m_energyTotalMeter = Placeholders.Child<Image>(energy.gameObject, "Meter");
		energy.m_disabledWhenFull = Placeholders.Child(energy.gameObject, "Refilling");

		MapDailyLogin.Add(map);
		DailyRewards(map);
		DailyChallenges(map, topBar);
		MidWeek(map);
		WhatsNew(map);
		Stats(map);
		FameMap(map);
		Notifications(map);
	}

	// The local notifications scheduled as the player leaves the game: one message (its localisation term) of each kind.
	static void Notifications(GameObject map)
	{
		NotificationManager notifications = Placeholders.Child<NotificationManager>(map, "Notifications");
		notifications.m_EnergyFull = new[] { "NOTIFICATION_ENERGY_FULL" };
		notifications.m_GatchaReady = new[] { "NOTIFICATION_GACHA_READY" };
		notifications.m_LiveShowAboutToStart = new[] { "NOTIFICATION_LIVESHOW_SOON" };
		notifications.m_LiveShowReady = new[] { "NOTIFICATION_LIVESHOW_READY" };
		notifications.m_LiveShowAlmostEnd = new[] { "NOTIFICATION_LIVESHOW_ENDING" };
		notifications.m_MondayResultReady = new[] { "NOTIFICATION_RESULTS_READY" };
		notifications.m_dailyChallengesCollectRewards = new[] { "NOTIFICATION_CHALLENGES_COLLECT" };
		notifications.m_dailyChallengesNewChallenges = new[] { "NOTIFICATION_CHALLENGES_NEW" };
		notifications.m_dailyChallengesIncompleteChallenges = new[] { "NOTIFICATION_CHALLENGES_INCOMPLETE" };
		notifications.m_dailyReward = new[] { "NOTIFICATION_DAILY_REWARD" };
	}

	// The fame map popup: one section per rank of the fans' ranks (the global FansManager) with its path, the rank backgrounds,
	// the friends part (the sign-in button while not signed in), and the rank, step and person prefabs.
	static void FameMap(GameObject map)
	{
		// One section per rank of the global FansManager.
		List<StatGradients.GradientElement> steps = Object.FindObjectOfType<FansManager>().m_aboveTransitionList.m_gradients;

		GameObject popup = Placeholders.Child(map, "FameMapPopup");
		Animator animator = popup.AddComponent<Animator>();
		ScrollRect scroll = Placeholders.Child<ScrollRect>(popup, "Scroll");
		scroll.content = Placeholders.Child(scroll.gameObject, "Content").AddComponent<RectTransform>();
		scroll.content.sizeDelta = new Vector2(0f, 300f);
		FameMap fameMap = scroll.content.gameObject.AddComponent<FameMap>();
		fameMap.m_scrollBar = Placeholders.Child<Scrollbar>(popup, "Scrollbar");
		Placeholders.Set(fameMap, "m_popupAnimator", animator);
		for (int i = 0; i < steps.Count; i++)
		{
			GameObject section = Placeholders.Child(scroll.content.gameObject, "Section" + i);
			section.AddComponent<RectTransform>();
			SplinePath path = Placeholders.Child<SplinePath>(section, "Path");
			path.Waypoints = new[] { Placeholders.Child(path.gameObject, "Start").transform, Placeholders.Child(path.gameObject, "End").transform };
			path.Waypoints[1].localPosition = new Vector3(0f, 100f, 0f);
			fameMap.m_mapSections.Add(section);
			fameMap.m_rankBackgrounds.Add(Placeholders.Child<Image>(popup, "RankBackground" + i).gameObject);
			fameMap.m_rankBackgrounds[i].SetActive(false);
		}
		fameMap.m_facebookButton = Placeholders.Child<Button>(popup, "FacebookButton").gameObject;
		MapFameRewards.Add(fameMap, popup);
		fameMap.m_facebookLeaderboard = Placeholders.Child(popup, "FacebookLeaderboard");
		fameMap.m_facebookLeaderboardContent = Placeholders.Child(fameMap.m_facebookLeaderboard, "Content");
		fameMap.m_facebookPermissionPopup = Placeholders.Child(popup, "FacebookPermissionPopup");
		fameMap.m_facebookPermissionPopup.SetActive(false);
		fameMap.m_gemBurst = GemBurst(popup);
		fameMap.m_particleCamera = map.transform.Find("GemParticleCamera").GetComponent<Camera>();

		fameMap.m_rankPrefab = Placeholders.Prefab("FameMapRank").AddComponent<Image>().gameObject.AddComponent<FameMapRank>();
		GameObject step = Placeholders.Prefab("FameMapStep");
		step.AddComponent<Image>();
		fameMap.m_stepPrefab = step.AddComponent<FameMapStep>();
		// The dances' logos (blank).
		DanceCardImages logos = Placeholders.Child<DanceCardImages>(popup, "DanceCardImages");
		logos.m_logoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		foreach (DanceScript.DanceType dance in DanceScript.m_dancesForPublic)
			logos.m_logoImages[dance] = Placeholders.Sprite(dance.ToString());
		Placeholders.Set(fameMap, "m_danceCardImages", logos);
		// A step's logo is hidden until a dance reward's step shows its dance's.
		Image logo = Placeholders.Child<Image>(step, "Logo");
		logo.gameObject.SetActive(false);
		Placeholders.Set(fameMap.m_stepPrefab, "m_logoImage", logo);
		GameObject person = Placeholders.Prefab("FameMapPerson");
		fameMap.m_personPrefab = person.AddComponent<FameMapPerson>();
		fameMap.m_personPrefab.m_border = Placeholders.Child<Image>(person, "Border");
		FameMapPersonInfo info = Placeholders.Child<FameMapPersonInfo>(person, "Info");
		Placeholders.Set(info, "m_nameText", Placeholders.Child<Text>(info.gameObject, "Name"));
		Placeholders.Set(info, "m_fansText", Placeholders.Child<Text>(info.gameObject, "Fans"));
		Placeholders.Set(info, "m_starImage", Placeholders.Child<Image>(info.gameObject, "Star"));
		Placeholders.Set(info, "m_fansDisplayFormat", "{0}");
		Placeholders.Set(info, "m_displayDuration", 3f);
		Placeholders.Set(info, "m_FansDisplayMultiplyer", 1f);
		info.gameObject.SetActive(false);
		Placeholders.Set(fameMap.m_personPrefab, "m_infoDisplay", info);
		// Its close button closes the popup (FameMap.OnDisable saves where the marker got to).
		Placeholders.Wire(Placeholders.Child<Button>(popup, "CloseButton").onClick, popup, "SetActive", false);
		popup.SetActive(false);
		Placeholders.Wire(Placeholders.Child<Button>(map, "FameMapButton").onClick, popup, "SetActive", true);
	}

	// The stats screen of dance cards: one card per public dance (shown with no moves yet too) and the card template.
	static void Stats(GameObject map)
	{
		StatsScreenScript stats = Placeholders.Child<StatsScreenScript>(map, "StatsScreen");
		stats.m_danceImages = stats.gameObject.AddComponent<DanceCardImages>();
		stats.m_danceImages.m_logoImagesUnlocked = new Dictionary<DanceScript.DanceType, Sprite> { [DanceScript.DanceType.Quickstep] = null };
		stats.m_showEmptyDances = true;
		stats.m_title = Placeholders.Child<Text>(stats.gameObject, "Title").gameObject;
		stats.m_scrollWindow = Placeholders.Child(stats.gameObject, "Cards");
		stats.m_backToDancesButton = Placeholders.Child<Button>(stats.gameObject, "BackToDances").gameObject;
		stats.m_backToRedroomButton = Placeholders.Child<Button>(stats.gameObject, "BackToRedroom").gameObject;
		stats.m_movePrefab = Placeholders.Child(stats.m_scrollWindow, "MoveCard");

		DanceInformationPanel card = Placeholders.Child<DanceInformationPanel>(stats.m_scrollWindow, "DanceCard");
		stats.m_dancePrefab = card.gameObject;
		Placeholders.Set(card, "m_levelText", Placeholders.Child<Text>(card.gameObject, "Level"));
		Placeholders.Set(card, "m_danceText", Placeholders.Child<Text>(card.gameObject, "Dance"));
		Placeholders.Set(card, "m_danceImage", Placeholders.Child<Image>(card.gameObject, "Logo"));
		Placeholders.Set(card, "m_button", card.gameObject.AddComponent<Button>());
		Placeholders.Set(card, "m_background", Placeholders.Child<Image>(card.gameObject, "Background"));
		DanceColourData colours = ScriptableObject.CreateInstance<DanceColourData>();
		colours.DanceColours = new List<DanceColourData.DanceColour>();
		Placeholders.Set(card, "m_danceColours", colours);
		Placeholders.Set(card, "m_lockedObjects", new[] { Placeholders.Child(card.gameObject, "Locked") });
		Placeholders.Set(card, "m_unlockedObjects", new[] { Placeholders.Child(card.gameObject, "Unlocked") });
		MapStats.Add(stats, map);
	}

	// The popup of a new version, with its button that collects the version's gems.
	static void WhatsNew(GameObject map)
	{
		WhatsNewPopup whatsNew = Placeholders.Child<WhatsNewPopup>(map, "WhatsNew");
		GameObject popup = Placeholders.Child(whatsNew.gameObject, "WhatsNewPopup");
		popup.SetActive(false);
		Placeholders.Set(whatsNew, "m_whatsNewPopup", popup);
		Placeholders.Set(popup.AddComponent<PopupHandler>(), "m_priority", 1);
		Placeholders.Set(whatsNew, "m_whatsNewButton", Placeholders.Child<Button>(popup, "CollectButton"));
		Placeholders.Set(whatsNew, "m_gemBurst", GemBurst(popup));
		Placeholders.Set(whatsNew, "m_gem", Placeholders.Child(popup, "Gem"));
		Placeholders.Set(whatsNew, "m_gamParticleCamera", map.transform.Find("GemParticleCamera").GetComponent<Camera>());
	}

	// The mid-week event's schedule, and its popup: the intro while the event is open, the cooldown after taking part.
	static void MidWeek(GameObject map)
	{
		Placeholders.Child<MidWeekScheduleManager>(map, "MidWeekSchedule");
		MidWeekEventScript popup = Placeholders.Child<MidWeekEventScript>(map, "MidWeekEvent");
		Placeholders.Set(popup, "m_IntroPopup", Placeholders.Child(popup.gameObject, "IntroPopup"));
		Placeholders.Set(popup, "m_CoolDownPopup", Placeholders.Child(popup.gameObject, "CoolDownPopup"));
		popup.gameObject.SetActive(false);
		Placeholders.Wire(Placeholders.Child<Button>(map, "MidWeekButton").onClick, popup.gameObject, "SetActive", true);
		MidWeekEmojiBuilder.Add(map, popup.transform.Find("IntroPopup").gameObject);
		MapMidWeekSkip.Add(popup, map.transform.Find("Shop/PurchasePanels").gameObject);
	}

	static DailyChallengeEntries.DailyChallengeEntry Entry(DailyChallengeEntries.Challenge challenge, DailyChallengeEntries.ChallengeType type, string description, int reward, int easy = -1, int medium = -1, int hard = -1)
	{
		return new DailyChallengeEntries.DailyChallengeEntry { m_challenge = challenge, m_challengeType = type, m_description = description, m_reward = reward,
			m_rewardType = DailyChallengeEntries.RewardType.Gems, m_easyThreshold = easy, m_mediumThreshold = medium, m_hardThreshold = hard };
	}

	// The challenge definitions, the challenges button with its badge, the popup with its reference cell, and the completion notification.
	static void DailyChallenges(GameObject map, GameObject topBar)
	{
		DailyChallengeEntries entries = Placeholders.Child<DailyChallengeEntries>(map, "DailyChallengeEntries");
		var standard = DailyChallengeEntries.ChallengeType.Standard;
		entries.m_dailyChallenges = new List<DailyChallengeEntries.DailyChallengeEntry>
		{
			Entry(DailyChallengeEntries.Challenge.CompleteAllDailyChallenges, standard, "CHALLENGE_COMPLETE_ALL", 20),
			Entry(DailyChallengeEntries.Challenge.EarnStars, standard, "CHALLENGE_EARN_STARS", 5, 3, 6, 9),
			Entry(DailyChallengeEntries.Challenge.CompleteDressRehearsals, standard, "CHALLENGE_COMPLETE_DRESS_REHEARSALS", 5, 1, 2, 3),
			Entry(DailyChallengeEntries.Challenge.PerformDanceSteps, standard, "CHALLENGE_PERFORM_DANCE_STEPS", 5, 10, 20, 30),
			Entry(DailyChallengeEntries.Challenge.TakeSelfieInWardrobe, DailyChallengeEntries.ChallengeType.SomethingDifferent, "CHALLENGE_TAKE_SELFIE_IN_WARDROBE", 5),
		};

		Camera camera = Placeholders.Child<Camera>(map, "GemParticleCamera");
		DailyChallengePopupHelper helper = Placeholders.Child<DailyChallengePopupHelper>(map, "DailyChallenges");
		Button open = Placeholders.Child<Button>(helper.gameObject, "OpenButton");
		GameObject badge = Placeholders.Child(open.gameObject, "Badge");
		GameObject panel = Placeholders.Child(helper.gameObject, "Panel");
		DailyChallengePopupScript popup = Placeholders.Child<DailyChallengePopupScript>(panel, "Popup");
		Placeholders.Set(popup, "m_allCompleted", Placeholders.Child(popup.gameObject, "AllCompleted"));
		Placeholders.Set(popup, "m_allCompletedTimer", Placeholders.Child<Text>(popup.gameObject, "AllCompletedTimer").gameObject);
		Placeholders.Set(popup, "m_allChallengesCellParent", Placeholders.Child(popup.gameObject, "AllChallenges"));
		Placeholders.Set(popup, "m_cellsParent", Placeholders.Child(popup.gameObject, "Cells"));
		Placeholders.Set(helper, "m_gemParticleCamera", camera);
		Placeholders.Set(helper, "m_popupScript", popup);
		Placeholders.Set(helper, "m_panel", panel);
		Placeholders.Set(helper, "m_bringToAttention", Placeholders.Child(open.gameObject, "Attention"));
		Placeholders.Set(helper, "m_bringToAttentionNumber", Placeholders.Child<Text>(badge, "Number"));
		Placeholders.Set(helper, "m_openButton", open);
		Placeholders.Set(helper, "m_closeButton", Placeholders.Child<Button>(panel, "CloseButton"));
		Placeholders.Set(helper, "m_fromWhere", "MapScene");
		Placeholders.Set(helper, "m_referenceDailyChallengeCell", ChallengeCell(panel, camera));

		DailyChallengeNotificationPanel notification = Placeholders.Child<DailyChallengeNotificationPanel>(map, "ChallengeNotification");
		notification.gameObject.AddComponent<Animator>();
		Placeholders.Set(notification, "m_challengeText", Placeholders.Child<Text>(notification.gameObject, "Challenge"));
		Placeholders.Set(notification, "m_rewardCount", Placeholders.Child<Text>(notification.gameObject, "Reward"));
		Placeholders.Set(notification, "m_TopBar", topBar);
		Placeholders.Set(notification, "m_blockerObject", Placeholders.Child(notification.gameObject, "Blocker"));
	}

	// Gems flying to the gems bar: the burst with its blank particle.
	static GemFlyerBurst GemBurst(GameObject parent)
	{
		GemFlyerBurst burst = Placeholders.Child<GemFlyerBurst>(parent, "GemBurst");
		burst.m_particleObject = Placeholders.Child(burst.gameObject, "GemParticle");
		burst.m_particleObject.SetActive(false);
		burst.m_burstTime = 0.1f;
		burst.m_flyTime = 0.5f;
		burst.m_burstProgressCurve = burst.m_travelProgressCurve = burst.m_midOffsetCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		return burst;
	}

	// The cell that the popup clones for each challenge: text, progress, reward, claim button and gem burst.
	static GameObject ChallengeCell(GameObject parent, Camera camera)
	{
		GameObject go = Placeholders.Child(parent, "ReferenceCell");
		Button button = Placeholders.Child<Button>(go, "ClaimButton");
		DailyChallengeCellScript cell = go.AddComponent<DailyChallengeCellScript>();
		Placeholders.Set(cell, "m_challengeText", Placeholders.Child<Text>(go, "Challenge"));
		Placeholders.Set(cell, "m_timer", Placeholders.Child<Text>(go, "Timer").gameObject);
		Slider slider = Placeholders.Child<Slider>(go, "Progress");
		Placeholders.Set(cell, "m_progressSlider", slider);
		Placeholders.Set(cell, "m_progressSliderText", Placeholders.Child<Text>(slider.gameObject, "Text"));
		Placeholders.Set(cell, "m_rewardCount", Placeholders.Child<Text>(go, "Reward"));
		Placeholders.Set(cell, "m_buttonContainer", button.gameObject);
		Placeholders.Set(cell, "m_collectedContainer", Placeholders.Child(go, "Collected"));
		Placeholders.Set(cell, "m_button", button);
		Placeholders.Set(cell, "m_backgoundImage", Placeholders.Child<Image>(go, "Background"));
		Placeholders.Set(cell, "m_gem", Placeholders.Child(go, "Gem"));
		Placeholders.Set(cell, "m_defaultImage", Placeholders.Child(go, "DefaultImage"));
		Placeholders.Set(cell, "m_gamParticleCamera", camera);
		Placeholders.Set(cell, "m_gemBurst", GemBurst(go));
		foreach (string inactive in new[] { "Collected", "DefaultImage" })
			go.transform.Find(inactive).gameObject.SetActive(false);
		return go;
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
		var days = new List<DailyReward>();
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
		Placeholders.Set(popup.AddComponent<PopupHandler>(), "m_priority", 2);
		Placeholders.Set(manager, "m_gameEventRaiser", popup.AddComponent<GameEventRaiser>());
		Placeholders.Set(manager, "m_collectButton", collect);
		Placeholders.Set(manager, "m_closeButton", close);
		Placeholders.Set(manager, "m_scrollRect", scroll);
	}

	// ---- The shop: the purchase panels, the energy refill (the shop screen is the ShopScene's, GemShop.cs) ----
	static void BuildShop(GameObject package)
	{
		GameObject shop = Placeholders.Child(package, "Shop");

		// The purchase panels: the object holding the three panels' data, and each panel with its helper.
		GameObject panels = Placeholders.Child(shop, "PurchasePanels");
		Panel<PanelDataBuyConfirmation>(panels, "BuyConfirmationPanel");
		Panel<PanelDataNotEnoughCurrency>(panels, "NotEnoughCurrencyPanel");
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
		ShopExclusives.Add(package, panels);
		ShopVip.Add(package, panels);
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
				OnStart = new UnityEvent(), OnFinished = new UnityEvent(), OnCanceled = new UnityEvent() }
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

	// A free bag's button that opens it and its timer (the free bag's and the VIP's): the countdown to the next free bag, the button live at zero.
	internal static GachaTimer FreeBag(GachaTrigger bag)
	{
		Button button = Placeholders.Child<Button>(bag.gameObject, "Button");
		Placeholders.Wire(button.onClick, bag, "Trigger");
		GachaTimer timer = bag.gameObject.AddComponent<GachaTimer>();
		Placeholders.Set(timer, "m_freeGachaButton", button);
		Placeholders.Set(timer, "m_timerText", Placeholders.Child<Text>(bag.gameObject, "Timer"));
		return timer;
	}

	// The gacha: the free bag with its timer, the paid bag's button (through the purchase panels), the box and the reveal.
	internal static void BuildGacha(GameObject package, GameObject panels)
	{
		GameObject gacha = Placeholders.Child(package, "Gacha");
		GameObject pick = Placeholders.Child(gacha, "GachaPick");
		GachaTrigger free = Placeholders.Child<GachaTrigger>(pick, "FreeBag");
		free.m_gachaType = GachaType.Free;
		GachaTrigger premium = Placeholders.Child<GachaTrigger>(pick, "PremiumBag");
		premium.m_gachaType = GachaType.Premium1;
		Placeholders.Wire(premium.gameObject.AddComponent<Button>().onClick, premium, "ConfirmPurchase", panels);
		GachaTimer timer = FreeBag(free);
		// The advert bag: the watch-ad option (hidden at first) shown only while an advert is ready, the advert's end opening the bag.
		GachaTrigger advertBag = Placeholders.Child<GachaTrigger>(pick, "AdvertBag");
		advertBag.m_gachaType = GachaType.Advert;
		GameObject watchAd = Placeholders.Child(advertBag.gameObject, "WatchAd");
		watchAd.SetActive(false);
		GalvodorAdvertManagerCaller caller = watchAd.AddComponent<GalvodorAdvertManagerCaller>();
		var finished = new UnityEvent();
		Placeholders.Wire(finished, advertBag, "Trigger");
		Placeholders.Set(caller, "m_onFinishAd", finished);
		AdvertRenderer renderer = advertBag.gameObject.AddComponent<AdvertRenderer>();
		renderer.adGamePlacement = GalvodorAdvertManagerPlacement.Gacha;
		Placeholders.Wire(renderer.RemoveAdvertOption, watchAd, "SetActive", false);
		Placeholders.Wire(renderer.ShowAdvertOption, watchAd, "SetActive", true);
		Placeholders.Set(timer, "m_advertRenderer", renderer);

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
		// Quitting the leaderboard's prize shows the board's canvas again, whose OK button then closes the board.
		Placeholders.Wire(reveal.m_quitButton.onClick, api, "ReshowLeaderboardCanvas");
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
		GachaDressReveal.Add(reveal);
		ShopOffers.AddToMap(package, ui, reveal);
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

	// The not-enough panel's offer of the gem pack: its button (a product card) on the panel's buy-gems panel.
	internal static void GemPack(PurchasePanelsHelper notEnough)
	{
		GameObject buyGemsPanel = Placeholders.Child(notEnough.gameObject, "BuyGemsPanel");
		GameObject buyGems = Placeholders.Child(buyGemsPanel, "BuyGemsButton");
		GemShop.ProductCard(buyGems);
		Placeholders.Set(notEnough, "m_buyGemsPanel", buyGemsPanel);
		Placeholders.Set(notEnough, "m_buyGemsButtons", new List<PurchasePanelsHelper.BuyGemsButton> { new PurchasePanelsHelper.BuyGemsButton { m_button = buyGems, m_productId = "gems_pack_1" } });
	}

	// A panel, hidden until the purchase helper opens it, and the data naming it on the panels' holder.
	internal static PurchasePanelsHelper Panel<T>(GameObject panels, string name) where T : PanelData
	{
		GameObject panel = Placeholders.Child(panels, name);
		panel.SetActive(false);
		PurchasePanelsHelper helper = panel.AddComponent<PurchasePanelsHelper>();
		T data = panels.AddComponent<T>();
		data.m_panelObject = panel;
		Placeholders.PurchasePanelText(helper, data);
		// The panel's text and buttons, hidden by a purchase that pays by itself (at or under the server's threshold).
		var visible = new List<GameObject> { panel.transform.Find("Text").gameObject };
		// The buy confirmation's buy button starts the purchase, which closes the panel.
		if (typeof(T) == typeof(PanelDataBuyConfirmation))
		{
			Button buy = Placeholders.Child<Button>(panel, "BuyButton");
			Placeholders.Wire(buy.onClick, helper, "MakePurchase");
			visible.Add(buy.gameObject);
		}
		var started = new UnityEvent();
		Placeholders.Wire(started, helper, "ClosePanel");
		Placeholders.Set(helper, "m_onPurchaseStarted", started);
		// Its cancel button closes it and tells the purchase's caller.
		Button cancel = Placeholders.Child<Button>(panel, "CancelButton");
		Placeholders.Wire(cancel.onClick, helper, "PanelCancelled");
		Placeholders.Wire(cancel.onClick, helper, "ClosePanel");
		visible.Add(cancel.gameObject);
		Placeholders.Set(helper, "m_visibleItems", visible);
		// The not-enough panel offers the gem pack.
		if (typeof(T) == typeof(PanelDataNotEnoughCurrency))
			GemPack(helper);
		return helper;
	}
}
