// The weekly leaderboard's scene: the couples' line-up and its camera, the three name/score
// slots, the stats panel, the time left, the prizes panel, the end-of-week sequence and the
// OK button, wired as the scene's calls. Also the global objects the leaderboard reads.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class LeaderboardsSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		// Kept in a local because the OK button is given it later.
		SwitchManagedScene switcher = Placeholders.Child<SwitchManagedScene>(root, "SceneSwitcher");

		Camera camera = Placeholders.Child<Camera>(root, "LeaderboardCamera");
		// The MainCamera tag lets Camera.main find this camera.
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 1.2f, -2f);

		// The couple template: both dancers' animators; its clones stand in line to the right.
		GameObject couples = Placeholders.Child(root, "Couples");
		// Only one couple is built, and it is handed to the character manager as m_singleCouple.
		GameObject couple = Placeholders.Child(couples, "Couple");
		IdleAnimRandomiser idle = couple.AddComponent<IdleAnimRandomiser>();
		Placeholders.Set(idle, "m_animatorFemale", Placeholders.Child<Animator>(couple, "Female"));
		Placeholders.Set(idle, "m_animatorMale", Placeholders.Child<Animator>(couple, "Male"));

		GameObject canvas = Placeholders.Child(root, "LeaderboardCanvas");
		canvas.AddComponent<Canvas>();

		LeaderboardCharacterManager characters = Placeholders.Child<LeaderboardCharacterManager>(root, "LeaderboardCharacterManager");
		Placeholders.Set(characters, "m_singleCouple", couple);
		Placeholders.Set(characters, "m_camera", camera);
		Placeholders.Set(characters, "m_rankIcon", Placeholders.Child<RankToIconScript>(canvas, "RankIcon"));
		// Empty arrays here give the component nothing to go through, rather than null.
		Placeholders.Set(characters, "m_competionObjects", new GameObject[0]);
		Placeholders.Set(characters, "m_firstPlaceGlitter", Placeholders.Child(couples, "FirstPlaceGlitter"));
		// UITexts is a private nested type, so it is reached by reflection. If it is renamed or
		// made public, GetNestedType with NonPublic returns null and CreateInstance throws.
		Type slotType = typeof(LeaderboardCharacterManager).GetNestedType("UITexts", System.Reflection.BindingFlags.NonPublic);
		string[] slotNames = { "Previous", "Active", "Next" };
		Array slots = Array.CreateInstance(slotType, slotNames.Length);
		// Three slots in a fixed order: Previous, Active, Next. Index 1 is the active slot, whose
		// score label is then set to "Fans".
		for (int i = 0; i < slotNames.Length; i++)
		{
			GameObject slot = Placeholders.Child(canvas, slotNames[i] + "Slot");
			object texts = Activator.CreateInstance(slotType);
			// Each text child is named after its field without the "m_" prefix, so "m_playerName"
			// becomes a "playerName" child under, for example, "ActiveSlot".
			foreach (string field in new[] { "m_position", "m_playerName", "m_playerScoreLabel", "m_playerScore" })
				Placeholders.Set(texts, field, Placeholders.Child<Text>(slot, field.Substring(2)));
			// Each texts object is an instance of the private type, stored at its slot's index.
			slots.SetValue(texts, i);
		}
		// The whole typed array is stored before element 1's score label is read back through the
		// m_playerScoreLabel field.
		Placeholders.Set(characters, "m_uiTexts", slots);
		((Text)slotType.GetField("m_playerScoreLabel").GetValue(slots.GetValue(1))).text = "Fans";

		// The lights hold two animators and a lighting rig, which gets a material from the shader
		// named "ShadowPass" and an empty array of realtime lights.
		DangerZoneLights lights = Placeholders.Child<DangerZoneLights>(root, "DangerZoneLights");
		Placeholders.Set(lights, "m_redSpot", Placeholders.Child<Animator>(lights.gameObject, "RedSpot"));
		Placeholders.Set(lights, "m_redPoint", Placeholders.Child<Animator>(lights.gameObject, "RedPoint"));
		LightingRig rig = Placeholders.Child<LightingRig>(lights.gameObject, "LightingRig");
		Placeholders.Set(rig, "m_shadowPassMaterial", new Material(Shader.Find("ShadowPass")));
		Placeholders.Set(rig, "m_realtimeLights", new GalvodorRealtimeLight[0]);
		Placeholders.Set(lights, "m_lightingRig", rig);
		Placeholders.Set(characters, "m_leaderboardLights", lights);
		LeaderboardsBadgeController badge = Placeholders.Child<LeaderboardsBadgeController>(canvas, "Badge");
		var levels = new List<LeaderboardsBadgeController.BadgeLevelDisplay>();
		// Four badge levels, Level0 to Level3, each showing a single child object and each with an
		// empty OnFirstTime event.
		for (int i = 0; i < 4; i++)
			levels.Add(new LeaderboardsBadgeController.BadgeLevelDisplay { Elements = new List<GameObject> { Placeholders.Child(badge.gameObject, "Level" + i) }, OnFirstTime = new UnityEngine.Events.UnityEvent() });
		Placeholders.Set(badge, "m_badgeLevelDisplayElements", levels);
		Placeholders.Set(characters, "m_badgeController", badge);

		// The prizes panel, opened by its button on a week's first showing.
		GameObject prizePanel = Placeholders.Child(canvas, "PrizePanel");
		// Hidden at start; the button wired below is what shows it.
		prizePanel.SetActive(false);
		characters.m_prizePanel = prizePanel;
		Button prizesButton = Placeholders.Child<Button>(canvas, "PrizesButton");
		// SetActive is wired with true, so the button only ever opens the panel; nothing here
		// closes it.
		Placeholders.Wire(prizesButton.onClick, prizePanel, "SetActive", true);
		Placeholders.Set(characters, "m_prizesButton", prizesButton);

		// The stats panel of the couple in front of the camera.
		LeaderboardStats stats = Placeholders.Child<LeaderboardStats>(root, "LeaderboardStats");
		// The stats read from the same character manager that the end of the week and the prizes
		// use.
		Placeholders.Set(stats, "m_leaderboardCharacterManager", characters);
		GameObject statsPanel = Placeholders.Child(canvas, "StatsPanel");
		Placeholders.Set(stats, "m_statsPanel", statsPanel);
		var ui = new LeaderboardStats.LeaderboardStatsUI();
		ui.m_trophy = Placeholders.Child<Image>(Placeholders.Child(statsPanel, "Trophy"), "Image");
		ui.m_trophyCountRoot = Placeholders.Child(ui.m_trophy.gameObject, "CountRoot");
		ui.m_trophyCount = Placeholders.Child<Text>(ui.m_trophyCountRoot, "TrophyCount");
		ui.m_rank = Placeholders.Child<Image>(statsPanel, "Rank");
		ui.m_fans = Placeholders.Child<Text>(statsPanel, "Fans");
		ui.m_creationTime = Placeholders.Child<Text>(statsPanel, "CreationTime");
		ui.m_bestDance = Placeholders.Child<Image>(statsPanel, "BestDance");
		ui.m_worstDance = Placeholders.Child<Image>(statsPanel, "WorstDance");
		ui.m_favouriteDress = Placeholders.Child<RawImage>(Placeholders.Child(statsPanel, "FavouriteDress"), "Image");
		ui.m_favouriteShoes = Placeholders.Child<RawImage>(Placeholders.Child(statsPanel, "FavouriteShoes"), "Image");
		ui.m_numTraining = Placeholders.Child<Text>(statsPanel, "Training");
		ui.m_numRehearsal = Placeholders.Child<Text>(statsPanel, "Rehearsal");
		ui.m_highestScore = Placeholders.Child<Text>(statsPanel, "HighestScore");
		ui.m_developer = Placeholders.Child(statsPanel, "Developer");
		Placeholders.Set(stats, "m_leaderboardStatsUI", ui);
		// Three entries, all null sprites.
		Placeholders.Set(stats, "m_trophies", new List<Sprite> { null, null, null });

		// The updater goes on the TimeLeft text's own object.
		Placeholders.Child<Text>(canvas, "TimeLeft").gameObject.AddComponent<LeaderboardTimeUpdater>();

		SetupLeaderboardButtons buttons = Placeholders.Child<SetupLeaderboardButtons>(canvas, "Buttons");
		buttons.m_backButton = Placeholders.Child(buttons.gameObject, "BackButton");
		buttons.m_nextButton = Placeholders.Child(buttons.gameObject, "NextButton");

		LeaderboardsOKButton ok = Placeholders.Child<LeaderboardsOKButton>(canvas, "OKButton");
		// A Button is added on the OK object, and its click calls TriggerLeaderboardRewardsOrExit
		// on the OK component.
		Placeholders.Wire(ok.gameObject.AddComponent<Button>().onClick, ok, "TriggerLeaderboardRewardsOrExit");
		Placeholders.Set(ok, "m_switchManagedScene", switcher);
		Placeholders.Set(ok, "m_leaderboardCanvas", canvas);
		var showGacha = new UnityEngine.Events.UnityEvent();
		// The gacha event calls back into the same OK component's HandleOpenGachaBagEvent.
		Placeholders.Wire(showGacha, ok, "HandleOpenGachaBagEvent");
		Placeholders.Set(ok, "m_showGachaEvent", showGacha);
		// The gacha's prefab, as on the map: the OK button reveals the week's prize with it (its Awake makes it GameManager's gacha).
		MapSceneBuilder.BuildGacha(root, Placeholders.Child(root, "PurchasePanels"));

		// The end of the week: from the last couple the camera steps to the winner, then the OK button shows.
		LeaderboardEndOfWeek endOfWeek = Placeholders.Child<LeaderboardEndOfWeek>(root, "LeaderboardEndOfWeek");
		Placeholders.Set(endOfWeek, "m_leaderboardCharacterManager", characters);
		var endOfWeekStart = new UnityEngine.Events.UnityEvent();
		// Raising the start event runs StartCameraSequence on LeaderboardEndOfWeek.
		Placeholders.Wire(endOfWeekStart, endOfWeek, "StartCameraSequence");
		Placeholders.Set(endOfWeek, "m_endOfWeekStart", endOfWeekStart);
		var endOfWeekEnd = new UnityEngine.Events.UnityEvent();
		// The end event calls SetInput(true) on the character manager, giving input back once the
		// sequence has run.
		Placeholders.Wire(endOfWeekEnd, characters, "SetInput", true);
		Placeholders.Set(endOfWeek, "m_endOfWeekEnd", endOfWeekEnd);

		// The prize marks over the couples (1st, 2nd-3rd, the rest) and the prizes panel's tiers and rewards.
		LeaderboardPrizes prizes = Placeholders.Child<LeaderboardPrizes>(root, "LeaderboardPrizes");
		Placeholders.Set(prizes, "m_leaderboardCharacterManager", characters);
		// Three prize objects, in order from first to third.
		Placeholders.Set(prizes, "m_prizes", new List<GameObject> { Placeholders.Child(canvas, "FirstPrize"), Placeholders.Child(canvas, "SecondPrize"), Placeholders.Child(canvas, "ThirdPrize") });
		LeaderboardsRewardsPanel rewards = Placeholders.Child<LeaderboardsRewardsPanel>(prizePanel, "RewardsPanel");
		Placeholders.Set(rewards, "m_tiersContainer", Placeholders.Child(rewards.gameObject, "Tiers"));
		Placeholders.Set(rewards, "m_rewardsContainer", Placeholders.Child(rewards.gameObject, "Rewards"));
		Placeholders.Set(rewards, "m_leaderboardCanvas", canvas);
		// The rewards panel's own gacha event is new and has no listeners, unlike the OK button's.
		Placeholders.Set(rewards, "m_showGachaEvent", new UnityEngine.Events.UnityEvent());
		// The tier is a prefab, while the reward template below is a child of the panel.
		GameObject tierPrefab = Placeholders.Prefab("LeaderboardTier");
		LeaderboardsTier tier = tierPrefab.AddComponent<LeaderboardsTier>();
		Placeholders.Set(tier, "m_button", tierPrefab.AddComponent<Button>());
		// The tier's own I2WeekName method is the callback that fills its week name.
		Placeholders.Set(tier, "m_nameLocalization", TierName(tierPrefab, tier, "I2WeekName"));
		Placeholders.Set(rewards, "m_tierPrefab", tierPrefab);
		GameObject rewardPrefab = Placeholders.Child(rewards.gameObject, "RewardTemplate");
		LeaderboardsReward reward = rewardPrefab.AddComponent<LeaderboardsReward>();
		Placeholders.Set(reward, "m_positionSetPrefixText", Placeholders.Child<Text>(rewardPrefab, "PositionPrefix"));
		Placeholders.Set(reward, "m_positionSetText", Placeholders.Child<Text>(rewardPrefab, "Position"));
		Placeholders.Set(reward, "m_positionSetSuffixText", Placeholders.Child<Text>(rewardPrefab, "PositionSuffix"));
		Placeholders.Set(reward, "m_quantityText", Placeholders.Child<Text>(rewardPrefab, "Quantity"));
		Placeholders.Set(rewards, "m_rewardPrefab", rewardPrefab);
		Placeholders.Set(rewards, "m_activeRewardBadges", new ActiveRewardBadge[0]);
		Placeholders.Set(rewards, "m_rewardElements", new LeaderboardRewardElement[0]);
		// The tutorial's leaderboard intro: player/Scenes/TutorialEnd.cs.
		TutorialEnd.AddToLeaderboards(root);

		// Finish comes after TutorialEnd has added its objects to the root.
		Placeholders.Finish(scene);
	}

	/// <summary>A tier name's text: the tag WEEKNAME, filled by the owner's I2 callback.</summary>
	public static DynamicLocalize TierName(GameObject parent, UnityEngine.Object owner, string callback)
	{
		// Only the Text is a new child, named "TierName". DynamicLocalize and I2Tags are added to
		// that same object.
		Text text = Placeholders.Child<Text>(parent, "TierName");
		DynamicLocalize localize = text.gameObject.AddComponent<DynamicLocalize>();
		localize.m_text = text;
		// The term holds the tag in angle brackets, "<WEEKNAME>", while the variable below uses
		// the bare "WEEKNAME".
		localize.m_term = "<WEEKNAME>";
		var value = new LocalizationVariableEvent();
		// The event is wired to the caller's method name on owner, such as I2WeekName on a
		// LeaderboardsTier.
		Placeholders.Wire(value, owner, callback);
		localize.m_i2Tags = text.gameObject.AddComponent<I2Tags>();
		// A single variable, so WEEKNAME is the only tag this text fills.
		Placeholders.Set(localize.m_i2Tags, "m_variableArray", new[] { new I2Variable { m_tag = "WEEKNAME", m_context = new VariableContext(value) } });
		return localize;
	}

	/// <summary>
	/// The global objects the leaderboard reads, in the global objects prefab: the fan ranks, the
	/// image sets, the league configuration and the league type.
	/// </summary>
	public static void AddGlobalObjects(GameObject globalObjects)
	{
		FansManager fans = Placeholders.Child<FansManager>(globalObjects, "FansManager");
		var gradients = new List<StatGradients.GradientElement>();
		// Ten elements, each at 1000 times its index plus one: 1000 for the first, 2000 for the
		// second, up to 10000 for the last.
		for (int i = 0; i < 10; i++)
			gradients.Add(new StatGradients.GradientElement { NewSubPointsForNextPoint = 1000 * (i + 1) });
		fans.m_upToTransitionList = Placeholders.Child<StatGradientsBehaviour>(fans.gameObject, "UpToTransition");
		// Both transition lists get the very same List instance, so a change to one is a change to
		// the other.
		fans.m_upToTransitionList.m_gradients = gradients;
		fans.m_aboveTransitionList = Placeholders.Child<StatGradientsBehaviour>(fans.gameObject, "AboveTransition");
		fans.m_aboveTransitionList.m_gradients = gradients;

		// An empty list, so the global ImageResources starts with no sets.
		Placeholders.Set(Placeholders.Child<ImageResources>(globalObjects, "ImageResources"), "m_ResourceSets", new List<ImageResourceSet>());
		// The league and type managers are added with no fields set.
		Placeholders.Child<LeaderboardsLeagueManager>(globalObjects, "LeaderboardsLeagueManager");
		Placeholders.Child<LeaderboardTypeManager>(globalObjects, "LeaderboardTypeManager");
	}
}
