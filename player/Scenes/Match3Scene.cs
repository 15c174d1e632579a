// The match-3 round's scenes (Match3Scene, Match3SceneLive, Match3SceneTraining): the board with
// Match3Script and its settings, the match-3 camera, the level tables that the objectives are
// chosen from, and the round's panels.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Match3SceneBuilder
{
	/// <summary>The round's scene; tutorial adds what a scene's tutorial holds and gives its FtueScene, else an FtueScene with no states.</summary>
	public static void Build(Scene scene, System.Func<GameObject, FtueScene> tutorial = null)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		SwitchManagedScene switcher = Placeholders.Child<SwitchManagedScene>(root, "SceneSwitcher");
		// The level tables go under the same root first, before any of the round's objects.
		BuildLevelTables(root);
		Placeholders.Child<ObjectiveFunctions>(root, "ObjectiveFunctions");
		PauseMenuBuilder.Add(root);
		// The dancers' scene of the round's dance is pulled in with the round.
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = "<DANCE_ANIMS_SCENE>", m_priority = ScenePackage.PriorityType.RequiredByCurrent,
			m_neededInTraining = true, m_neededInRehearsal = true, m_neededInLiveShow = true } };

		// The board wakes when the round's scenes are in and the scene transitions in.
		GameObject board = Placeholders.Child(root, "Match3");
		// The board starts inactive; the transitionIn event wired next turns it on.
		board.SetActive(false);
		var transitionIn = new UnityEngine.Events.UnityEvent();
		// transitionIn collects several listeners: the board here, then the results canvas and
		// DanceShow further down, along with whatever Match3Lighting.Add adds to it.
		Placeholders.Wire(transitionIn, board, "SetActive", true);
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		Match3Script match3 = board.AddComponent<Match3Script>();
		match3.m_ftueHasMovesLimit = true;
		// A new data asset in which only m_clothes is set, to an empty ClothingDataOp; every other
		// op keeps its default.
		match3.m_characterData = ScriptableObject.CreateInstance<CharacterCustomisationData>();
		match3.m_characterData.m_clothes = new ClothingDataOp();
		BoardLifeParameters life = board.AddComponent<BoardLifeParameters>();
		// The normal hint delay is 5, and the tutorial one, set next, is 3.
		life.m_hintDelay = 5f;
		life.m_hintDelayFtue = 3f;
		// All eight curves are the same straight line from (0,0) to (1,1), each its own
		// AnimationCurve.
		foreach (string curve in new[] { "m_swapTileCurve", "m_shrinkTileCurve", "m_bombReactionCurve", "m_mergeCurve", "m_tileSwapFailCurve", "m_tileSwapHintCurve", "m_dressBonusLandsCurve", "m_curveParticlePositionLerp" })
			Placeholders.Set(life, curve, AnimationCurve.Linear(0f, 0f, 1f, 1f));

		Camera camera = Placeholders.Child<Camera>(root, "Match3Camera");
		camera.orthographic = true;
		camera.orthographicSize = 12f;
		camera.transform.position = new Vector3(0f, 0f, -10f);
		// This same camera is also given to the particle manager as its match-3 particle camera.
		match3.m_match3Camera = camera;
		match3.m_gridContainer = Placeholders.Child(board, "GridContainer");
		// The renderer returned is on the inactive reference tile that Tile makes.
		match3.m_referenceTile = Tile(board);
		match3.m_spriteReference = Sprites(board);
		match3.m_match3Threats = board.AddComponent<Match3Threats>();
		// Match3ThreatsBuilder fills the threats component once it exists on the board.
		Match3ThreatsBuilder.Add(match3.m_match3Threats);

		ParticleEffectManager particles = Placeholders.Child<ParticleEffectManager>(root, "ParticleEffectManager");
		particles.m_boardLifeParameters = life;
		particles.m_particleCamera = Placeholders.Child<Camera>(particles.gameObject, "ParticleCamera");
		particles.m_match3ParticleCamera = camera;
		// Five tile colours, in the same order as the top panel's card background colours set in
		// BuildPanel: red, yellow, green, blue, magenta.
		particles.m_tileColours = new[] { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta };
		particles.m_referenceParticles = new Dictionary<ParticleEffectManager.EffectType, ParticleEffectManager.EffectData>();
		// Every EffectType value gets an entry with a prefab named after the type. Effect caches
		// prefabs by name, so later builds reuse them.
		foreach (ParticleEffectManager.EffectType type in System.Enum.GetValues(typeof(ParticleEffectManager.EffectType)))
			particles.m_referenceParticles[type] = new ParticleEffectManager.EffectData { m_gameObject = Effect(type.ToString()) };
		match3.m_particleEffectManager = particles;
		// BuildPanel must run before the scene swap below, because it is what sets
		// match3.m_topPanelScript, which the swap reads.
		BuildPanel(root, match3, particles);
		Match3MovesOffer.Add(root, match3);

		// The swap from the board to the show's stage: the dancers' camera and the bloom camera.
		SceneSwapScript swap = Placeholders.Child<SceneSwapScript>(root, "SceneSwap");
		swap.m_match3Script = match3;
		// Reads the top panel that BuildPanel stored on match3.
		swap.m_topPanelScript = match3.m_topPanelScript;
		swap.m_cameraWithDancers = Placeholders.Child<Camera>(swap.gameObject, "DancersCamera");
		swap.m_cameraWithBloomObj = Placeholders.Child(swap.gameObject, "BloomCamera");
		// The bloom object gets a Camera first, then the BloomOptimized effect on the same object.
		swap.m_cameraWithBloomObj.AddComponent<Camera>();
		swap.m_cameraWithBloomObj.AddComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
		swap.m_rehearsalTutorial = Placeholders.Child(swap.gameObject, "RehearsalTutorial");
		swap.m_liveShowTutorial = Placeholders.Child(swap.gameObject, "LiveShowTutorial");
		// Both tutorial objects start inactive.
		swap.m_rehearsalTutorial.SetActive(false);
		swap.m_liveShowTutorial.SetActive(false);
		swap.m_danceUnlockedPopup = new UnityEngine.Events.UnityEvent();
		// The top panel's object is the only one toggled on a win; the two disable lists are
		// empty.
		Placeholders.Set(swap, "m_toggleObjectsOnWin", new[] { match3.m_topPanelScript.gameObject });
		Placeholders.Set(swap, "m_disableObjectsAfterSwitch", new GameObject[0]);
		Placeholders.Set(swap, "m_disableObjectsAtJudges", new GameObject[0]);
		// match3 keeps the swap's GameObject, not the component.
		match3.m_sceneSwapScriptObj = swap.gameObject;
		Match3LiveShow.Add(root, match3, swap);
		// The lighting gets the same transitionIn event, so its listeners join the board's.
		Match3Lighting.Add(swap, transitionIn);

		// The scene's tutorial, once the board and its panels are there for its events to call.
		FtueScene ftue;
		// With a tutorial, the delegate builds it under root and returns its FtueScene. Otherwise
		// an FtueScene with an empty state list is added, so the wiring below always has a target.
		if (tutorial != null)
			ftue = tutorial(root);
		else
		{
			ftue = Placeholders.Child<FtueScene>(root, "FtueScene");
			ftue.m_StateNodeList = new FtueScene.StateNode[0];
		}
		// Only the scene named Match3Scene gets TutorialEnd's show part; Match3SceneLive and
		// Match3SceneTraining do not.
		if (scene.name == "Match3Scene")
			TutorialEnd.AddToShow(ftue);
		// Built after the FtueScene exists, because the results wire their tutorial events to it.
		GameObject results = BuildResults(root, switcher, ftue);
		// TutorialRehearsal gets the same root, FtueScene and board once the results are in place.
		TutorialRehearsal.AddRound(root, ftue, match3);
		// Added after the board's listener, so transitionIn switches on the board, then the
		// results canvas, then DanceShow.
		Placeholders.Wire(transitionIn, results, "SetActive", true);
		// The path depends on BuildPanel naming the root child "Canvas" and its child "DanceShow".
		// If either name changes, Find returns null and .gameObject throws.
		Placeholders.Wire(transitionIn, root.transform.Find("Canvas/DanceShow").gameObject, "SetActive", true);

		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The round's results: the objectives' containers, the fans panel, and the listener that opens
	/// them when the board turns off; its continue events go on to the next scene.
	/// </summary>
	static GameObject BuildResults(GameObject root, SwitchManagedScene switcher, FtueScene ftue)
	{
		// The caller wires this returned object to transitionIn, so it starts inactive.
		GameObject canvas = Placeholders.Child(root, "Results");
		canvas.SetActive(false);
		ObjectiveSceneScript results = Placeholders.Child<ObjectiveSceneScript>(canvas, "Objectives");
		GameObject go = results.gameObject;
		// The Canvas goes on the Results object itself, while ObjectiveSceneScript sits on its
		// "Objectives" child.
		Placeholders.Set(results, "m_canvas", canvas.AddComponent<Canvas>());
		GameObject checker = Placeholders.Child(go, "FtueChecker");
		checker.SetActive(false);
		Placeholders.Set(results, "m_ftueChecker", checker);
		ResultObjective step = Placeholders.Child<ResultObjective>(go, "ReferenceObjective");
		// Card fills the shared name, icon, image and background fields before the step's own
		// fields are set.
		Card(step);
		step.m_outerCardGlowImage = Placeholders.Child<Image>(step.gameObject, "Glow");
		step.m_tick = Placeholders.Child(step.gameObject, "Tick");
		step.m_cross = Placeholders.Child(step.gameObject, "Cross");
		step.m_sceneScript = results;
		Placeholders.Set(results, "m_referenceObjective", step.gameObject);
		results.m_objectiveColours = go.AddComponent<ObjectiveColours>();
		results.m_gemImages = Gems(go);
		GameObject star = Placeholders.Child<Image>(go, "ReferenceStar").gameObject;
		// The star template gets an Animator and an ActiveStarState whose inner glow starts
		// hidden.
		star.AddComponent<Animator>();
		ActiveStarState starState = star.AddComponent<ActiveStarState>();
		starState.m_activeInnerGlow = Placeholders.Child(star, "InnerGlow");
		starState.m_activeInnerGlow.SetActive(false);
		Placeholders.Set(results, "m_referenceStar", star);
		Placeholders.Set(results, "m_referenceStarParticle", Placeholders.Child(go, "ReferenceStarParticle"));
		Placeholders.Set(results, "m_referenceFansX", Placeholders.Child<Text>(go, "ReferenceFansX").gameObject);
		// The reward cards, one per move of a dance.
		var rewards = new GameObject[5];
		// Five cards, RewardCard0 to RewardCard4, each inactive and each pointing back to the
		// results script.
		for (int i = 0; i < rewards.Length; i++)
		{
			ResultCard card = Placeholders.Child<ResultCard>(go, "RewardCard" + i);
			Card(card);
			card.m_nameBackground = Placeholders.Child<Image>(card.gameObject, "NameBackground");
			card.m_lockIcon = Placeholders.Child(card.gameObject, "Lock");
			card.gameObject.AddComponent<Animator>();
			card.m_sceneScript = results;
			card.gameObject.SetActive(false);
			rewards[i] = card.gameObject;
		}
		Placeholders.Set(results, "m_rewardsObjList", rewards);
		GameObject objectives = Placeholders.Child(go, "ObjectiveContainer");
		Placeholders.Set(results, "m_objectiveContainer", objectives);
		// Three containers, Objective0 to Objective2, each with "Steps" and "Stars" children under
		// it.
		var containers = new ObjectiveSceneScript.ObjectiveContainer[3];
		for (int i = 0; i < containers.Length; i++)
		{
			GameObject container = Placeholders.Child(objectives, "Objective" + i);
			containers[i] = new ObjectiveSceneScript.ObjectiveContainer { m_container = container, m_objectiveParent = Placeholders.Child(container, "Steps"), m_starParent = Placeholders.Child(container, "Stars") };
		}
		Placeholders.Set(results, "m_objectiveContainers", containers);
		GameObject rehearsal = Placeholders.Child(go, "DressRehearsal");
		Placeholders.Set(results, "m_dressRehearsalContainer", rehearsal);
		Placeholders.Set(results, "m_dressRehearsalStarsParent", Placeholders.Child(rehearsal, "Stars"));
		GameObject rehearsalLock = Placeholders.Child(rehearsal, "Lock");
		Placeholders.Set(results, "m_dressRehearsalLockRoot", rehearsalLock);
		// The unlock animator lives on the dress rehearsal's lock object.
		Placeholders.Set(results, "m_unlockAnim", rehearsalLock.AddComponent<Animator>());
		Placeholders.Set(results, "m_rewardsContainer", Placeholders.Child(go, "Rewards"));
		results.m_stackPosition = Placeholders.Child(go, "Stack");
		// The stack position gets a RectTransform added.
		results.m_stackPosition.AddComponent<RectTransform>();
		// Empty arrays: no extra objects are toggled for success or failure.
		results.m_successObjects = new GameObject[0];
		results.m_failObjects = new GameObject[0];
		results.m_fansPanel = Placeholders.Child(go, "FansPanel");
		// The fans panel starts hidden, and so does the dress booster panel inside it.
		results.m_fansPanel.SetActive(false);
		results.m_newFansText = Placeholders.Child<Text>(results.m_fansPanel, "NewFans");
		Placeholders.Set(results, "m_animateFansPanel", results.m_fansPanel.AddComponent<Animator>());
		results.m_dressFanBoosterPanel = Placeholders.Child(results.m_fansPanel, "DressFanBooster");
		results.m_dressFanBoosterPanel.SetActive(false);
		results.m_dressFanBoosterText = Placeholders.Child<Text>(results.m_dressFanBoosterPanel, "Text");
		Placeholders.Set(results, "m_particleTransitionSetup", new ParticleTransitionHelper());
		Match3Results.Add(go, results);

		// Past the results: the tutorial's round goes on with the tutorial, other rounds to the scene pushed for them.
		foreach (string field in new[] { "m_trainingFailContinueEvents", "m_rehearsalFailContinueEvents", "m_trainingSuccessContinueEvents", "m_rehearsalSuccessContinueEvents", "m_ftueRehearsal", "m_ftueTraining", "m_ftueSecondRehearsal", "m_ftuePassLevelUp", "m_ftuePassUnlockDance" })
			Placeholders.Set(results, field, new UnityEngine.Events.UnityEvent());
		// A successful rehearsal goes to whatever scene the switcher has next. Every other
		// outcome, failed rehearsal or any training, goes to "MapScene".
		Placeholders.Wire(results.m_rehearsalSuccessContinueEvents, switcher, "SwitchToNextScene");
		Placeholders.Wire(results.m_rehearsalFailContinueEvents, switcher, "SwitchTo", "MapScene");
		Placeholders.Wire(results.m_trainingSuccessContinueEvents, switcher, "SwitchTo", "MapScene");
		Placeholders.Wire(results.m_trainingFailContinueEvents, switcher, "SwitchTo", "MapScene");
		// The tutorial's rounds end through the scene's tutorial: its next sub-state (RoundCompleted in TutorialLiveRound) moves it on.
		foreach (UnityEngine.Events.UnityEvent ftueEvent in new[] { results.m_ftueRehearsal, results.m_ftueTraining, results.m_ftueSecondRehearsal })
			Placeholders.Wire(ftueEvent, ftue, "TriggerIncrementSubState");
		// The three tutorial round events all call TriggerIncrementSubState on the one FtueScene,
		// whether it came from the delegate or is the empty default. The two pass events instead
		// call back into the results script itself.
		Placeholders.Wire(results.m_ftuePassLevelUp, results, "FtuePassLevelUp");
		Placeholders.Wire(results.m_ftuePassUnlockDance, results, "FtuePassDanceUnlock");

		GameEventListener listener = Placeholders.Child<GameEventListener>(canvas, "OpenObjectives");
		// The listener reacts only to the event named "OpenMatch3Objectives" and calls
		// ObjectivesStart on the results script.
		var open = new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenMatch3Objectives", m_actionsOnEvent = new UnityEngine.Events.UnityEvent() };
		Placeholders.Wire(open.m_actionsOnEvent, results, "ObjectivesStart");
		listener.m_eventsToListenFor = new[] { open };
		// Returns the canvas rather than the script, because the caller wires the canvas's
		// activation.
		return canvas;
	}

	/// <summary>
	/// The round's top panel: the moves counter, the tile objectives (a card template), the dance's
	/// star objectives (templates), the title swoosh that hands input to the board, the dress
	/// boosts and the end of the round.
	/// </summary>
	static void BuildPanel(GameObject root, Match3Script match3, ParticleEffectManager particles)
	{
		// Build's Find of "Canvas/DanceShow" depends on the name "Canvas".
		GameObject canvas = Placeholders.Child(root, "Canvas");
		CoreTopPanelScript panel = Placeholders.Child<CoreTopPanelScript>(canvas, "TopPanel");
		GameObject top = panel.gameObject;
		panel.m_match3 = match3;
		panel.m_particleEffectManager = particles;
		// The same five colours in the same order as the particle manager's tile colours.
		panel.m_cardBackgroundColours = new List<Color> { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta };
		Camera uiCamera = Placeholders.Child<Camera>(top, "UICamera");
		// The UI camera is a child of the top panel. The root canvas renders through it, and
		// DanceShow is given the same camera below.
		canvas.AddComponent<Canvas>().worldCamera = uiCamera;
		Placeholders.Set(panel, "m_uiCamera", uiCamera);
		Placeholders.Set(panel, "m_spinnyDressCamera", Placeholders.Child<Camera>(top, "DressCamera"));
		Placeholders.Set(panel, "m_fansBucket", Placeholders.Child(top, "FansBucket"));
		Placeholders.Set(panel, "m_showExtraMovesContainer", Placeholders.Child(top, "ExtraMoves"));
		panel.m_rehearsalFansUI = Placeholders.Child(top, "RehearsalFans");
		panel.m_rehearsalFansText = Placeholders.Child<Text>(panel.m_rehearsalFansUI, "Text");
		panel.m_dressFansMultiplierUI = Placeholders.Child(top, "DressFansMultiplier");
		panel.m_dressFansMultiplierText = Placeholders.Child<Text>(panel.m_dressFansMultiplierUI, "Text");

		// The boosters an activated dance step fires: none, at every level.
		DanceStepBoosters stepBoosters = top.AddComponent<DanceStepBoosters>();
		// One booster with a single level whose booster list is empty.
		Placeholders.Set(stepBoosters, "m_boosters", new[] { new DanceStepBoosters.DanceStepBooster { m_levels = new[] { new DanceStepBoosters.DanceStepBoosterLevels { m_boosters = new List<Booster>() } } } });
		Placeholders.Set(panel, "m_defaultDanceStepBoosters", stepBoosters);

		Match3MovesScript moves = Placeholders.Child<Match3MovesScript>(top, "Moves");
		panel.m_movesScript = moves;
		Placeholders.Set(moves, "m_movesUI", moves.gameObject);
		Placeholders.Set(moves, "m_movesText", Placeholders.Child<Text>(moves.gameObject, "MovesText"));
		GameObject extra = Placeholders.Child(moves.gameObject, "ExtraMoves");
		Placeholders.Set(moves, "m_extraMovesUI", extra);
		// The one ExtraMoves object is used both as the UI and as the text container.
		Placeholders.Set(moves, "m_extraMovesTextContainer", extra);
		Placeholders.Set(moves, "m_extraMovesText", Placeholders.Child<Text>(extra, "ExtraMovesText"));
		Placeholders.Set(moves, "m_movesRemainingWarning", Placeholders.Child(moves.gameObject, "Warning"));
		Placeholders.Set(moves, "m_movesAnim", moves.gameObject.AddComponent<Animator>());

		panel.m_objectiveUI = Placeholders.Child(top, "Objectives");
		panel.m_referenceTilesObjective = TileObjective(panel.m_objectiveUI, match3);
		panel.m_danceStepUI = Placeholders.Child(top, "DanceSteps");
		panel.m_danceObjective = Placeholders.Child<DanceObjective>(panel.m_danceStepUI, "DanceObjective");
		panel.m_danceObjective.m_whatToRender = DanceObjective.WhatToRenderEnum.CurrentLevel;
		panel.m_danceObjective.m_showProgress = true;
		panel.m_danceObjective.m_referenceStarObjective = StarObjective(panel.m_danceObjective.gameObject);

		// The objective cards that the objectives' title deals out, one holder per star.
		var buckets = new GameObject[4];
		// Four buckets, ObjectiveBucket0 to ObjectiveBucket3, each with three inactive cards,
		// Card0 to Card2. Each card has a DanceMoveImage child, and the buckets themselves also
		// start inactive.
		for (int i = 0; i < buckets.Length; i++)
		{
			buckets[i] = Placeholders.Child(top, "ObjectiveBucket" + i);
			for (int j = 0; j < 3; j++)
			{
				GameObject card = Placeholders.Child<Image>(buckets[i], "Card" + j).gameObject;
				Placeholders.Child<Image>(card, "DanceMoveImage");
				card.SetActive(false);
			}
			buckets[i].SetActive(false);
		}
		Placeholders.Set(panel, "m_objectiveBucket", buckets);

		SwooshScript swoosh = Placeholders.Child<SwooshScript>(top, "Swoosh");
		panel.m_swooshScript = swoosh;
		swoosh.m_match3 = match3;
		Placeholders.Set(swoosh, "m_swooshObject", Placeholders.Child<Image>(swoosh.gameObject, "Banner").gameObject);
		Placeholders.Set(swoosh, "m_overlayImage", Placeholders.Child<Image>(swoosh.gameObject, "Overlay"));
		Placeholders.Set(swoosh, "m_textAnim", Placeholders.Child<Animator>(swoosh.gameObject, "Title"));
		Placeholders.Set(swoosh, "m_swooshBlockers", new List<GameObject>());
		// The in and out speeds are both 4, the overlay fade is 2, and both delays are 0.5.
		Placeholders.Set(swoosh, "m_swooshInSpeed", 4f);
		Placeholders.Set(swoosh, "m_swooshOutSpeed", 4f);
		Placeholders.Set(swoosh, "m_overlayFadeSpeed", 2f);
		Placeholders.Set(swoosh, "m_swooshDelay", 0.5f);
		Placeholders.Set(swoosh, "m_swooshObjectivesDelay", 0.5f);

		// The dance cards that an activated objective turns into: the card prefab and its holder.
		DanceShowScript show = Placeholders.Child<DanceShowScript>(canvas, "DanceShow");
		// Starts inactive; Build wires transitionIn to show it, finding it by its path.
		show.gameObject.SetActive(false);
		show.m_coreTopPanelScript = panel;
		show.m_gemImages = Gems(show.gameObject);
		show.m_objectiveColours = show.gameObject.AddComponent<ObjectiveColours>();
		// A RectTransform is added to the Cards child and stored as the card parent.
		show.m_cardParent = Placeholders.Child(show.gameObject, "Cards").AddComponent<RectTransform>();
		Placeholders.Set(show, "m_uiCamera", uiCamera);
		// The dance card is a prefab, not a child, filled by the same Card helper as the result
		// cards.
		ResultCard danceCard = Placeholders.Prefab("DanceCard").AddComponent<ResultCard>();
		Card(danceCard);
		show.m_referenceResultCard = danceCard;

		Match3DressBoosts boosts = Placeholders.Child<Match3DressBoosts>(canvas, "DressBoosts");
		boosts.m_match3Script = match3;
		Match3EndGame endGame = Placeholders.Child<Match3EndGame>(canvas, "EndGame");
		endGame.m_match3Script = match3;
		endGame.m_coreTopPanelScript = panel;
		// The links back to match3 are set last, once the panel is complete. Build reads
		// m_topPanelScript only after this method returns.
		match3.m_topPanelScript = panel;
		match3.m_match3EndGame = endGame;
	}

	/// <summary>The card of one tile objective: its count and the images the card sets.</summary>
	static StepTilesObjective TileObjective(GameObject parent, Match3Script match3)
	{
		StepTilesObjective card = Placeholders.Child<StepTilesObjective>(parent, "TileObjective");
		GameObject go = card.gameObject;
		card.m_Match3Script = match3;
		// Gems adds the gem images to the card's own object.
		card.m_images = Gems(go);
		card.m_danceImages = go.AddComponent<DanceMoveImages>();
		card.m_danceImages.m_defaultImage = Placeholders.Sprite("DanceMove");
		card.m_flareImage = Placeholders.Child<Image>(go, "Flare");
		// The flare's text is a child of the flare image.
		card.m_flareText = Placeholders.Child<Text>(card.m_flareImage.gameObject, "Text");
		card.m_visibleObject = Placeholders.Child<Image>(go, "Visible").gameObject;
		card.m_descriptionText = Placeholders.Child<Text>(go, "Description");
		card.m_countText = Placeholders.Child<Text>(go, "Count");
		card.m_objectiveImage = Placeholders.Child<Image>(go, "Image");
		card.m_objectiveDanceImage = Placeholders.Child<Image>(go, "DanceImage");
		// The card back is an Image on the card's own object, not on a child.
		card.m_cardBackImage = go.AddComponent<Image>();
		card.m_completeTick = Placeholders.Child<Image>(go, "Tick");
		card.m_boosterFlareImage = Placeholders.Child<Image>(go, "BoosterFlare");
		card.m_button = go.AddComponent<Button>();
		// Clicking the card calls its own Activate.
		Placeholders.Wire(card.m_button.onClick, card, "Activate");
		card.m_sparkleOverlay = Placeholders.Child(go, "Sparkle");
		card.m_ftueFinger = Placeholders.Child(go, "FtueFinger");
		// Both fingers start hidden.
		card.m_ftueFinger.SetActive(false);
		card.m_normalFinger = Placeholders.Child(go, "Finger");
		card.m_normalFinger.SetActive(false);
		Placeholders.Set(card, "m_objectiveReadyAnim", go.AddComponent<Animator>());
		return card;
	}

	/// <summary>A result or dance card's name, icon, objective image and background.</summary>
	static void Card(ResultObjective card)
	{
		card.m_danceName = Placeholders.Child<Text>(card.gameObject, "DanceName");
		card.m_danceIcon = Placeholders.Child<Image>(card.gameObject, "DanceIcon");
		card.m_objectiveImage = Placeholders.Child<Image>(card.gameObject, "ObjectiveImage");
		// The background Image goes on the card's own object, not on a child.
		card.m_backgroundImage = card.gameObject.AddComponent<Image>();
	}

	/// <summary>The objectives' gem images.</summary>
	static ObjectiveImages Gems(GameObject go)
	{
		ObjectiveImages images = go.AddComponent<ObjectiveImages>();
		images.m_objectiveImages = new Dictionary<GameManager.CoreLoopObjectiveType, Sprite>();
		// One sprite per CoreLoopObjectiveType value, named "Gem" plus the value's name, so every
		// value of the enum gets an entry.
		foreach (GameManager.CoreLoopObjectiveType type in System.Enum.GetValues(typeof(GameManager.CoreLoopObjectiveType)))
			images.m_objectiveImages[type] = Placeholders.Sprite("Gem" + type);
		return images;
	}

	/// <summary>A star objective of the dance, with its step objective and star templates.</summary>
	static DanceStarObjective StarObjective(GameObject parent)
	{
		DanceStarObjective star = Placeholders.Child<DanceStarObjective>(parent, "StarObjective");
		GameObject go = star.gameObject;
		star.m_referenceStar = Placeholders.Child<Image>(go, "Star");
		star.m_text = Placeholders.Child<Text>(go, "Multiplier");
		star.m_tick = Placeholders.Child<Image>(go, "Tick");
		star.m_starParticles = Placeholders.Child(go, "StarParticles");
		star.m_starInnerGlow = Placeholders.Child(go, "StarInnerGlow");
		// The particles and inner glow start hidden.
		star.m_starParticles.SetActive(false);
		star.m_starInnerGlow.SetActive(false);
		// Both templates are built by StepObjective and differ only in their names.
		star.m_referenceStepObjective = StepObjective(go, "StepObjective");
		star.m_referenceJudgeObjective = StepObjective(go, "JudgeObjective");
		return star;
	}

	static DanceStepObjective StepObjective(GameObject parent, string name)
	{
		DanceStepObjective step = Placeholders.Child<DanceStepObjective>(parent, name);
		step.m_visibleObject = Placeholders.Child<Image>(step.gameObject, "Visible").gameObject;
		step.m_descriptionText = Placeholders.Child<Text>(step.gameObject, "Description");
		step.m_countText = Placeholders.Child<Text>(step.gameObject, "Count");
		step.m_objectiveImage = Placeholders.Child<Image>(step.gameObject, "Image");
		step.m_completeTick = Placeholders.Child<Image>(step.gameObject, "Tick");
		// An empty list, so nothing is hidden in a replay.
		step.m_disableInReplay = new List<GameObject>();
		return step;
	}

	/// <summary>An effect's prefab: blank, made once.</summary>
	static GameObject Effect(string name)
	{
		// A cached prefab is returned only while it still exists. Unity's != null counts a
		// destroyed prefab as missing, so it is made again and stored under the same name. The
		// static cache outlives one Build, so a second build asking for the same name gets the
		// same prefab.
		return s_effects.TryGetValue(name, out GameObject effect) && effect != null ? effect : (s_effects[name] = Placeholders.Prefab(name));
	}

	static readonly Dictionary<string, GameObject> s_effects = new Dictionary<string, GameObject>();

	/// <summary>The reference tile that the board's pool is copied from: a sprite with its countdown and bomb texts.</summary>
	static SpriteRenderer Tile(GameObject board)
	{
		GameObject tile = Placeholders.Child(board, "ReferenceTile");
		SpriteRenderer renderer = tile.AddComponent<SpriteRenderer>();
		tile.AddComponent<Animator>();
		TileScript script = tile.AddComponent<TileScript>();
		Placeholders.Set(script, "m_text", Placeholders.Child<SpriteRenderer>(tile, "Text"));
		Placeholders.Set(script, "m_bombText", Placeholders.Child<SpriteRenderer>(tile, "BombText"));
		// Inactive, so the template itself never shows on the board.
		tile.SetActive(false);
		// Returns the renderer, which is what match3's m_referenceTile holds.
		return renderer;
	}

	static Match3Sprites Sprites(GameObject board)
	{
		Match3Sprites sprites = board.AddComponent<Match3Sprites>();
		// Blank names sprites by kind and index, so normal tiles get Tile0 to Tile4. Each tile and
		// bomb kind has 5, the multipliers 6 and the countdowns 10.
		sprites.m_normal = Blank("Tile", 5);
		sprites.m_horizontalBomb = Blank("HBomb", 5);
		sprites.m_verticalBomb = Blank("VBomb", 5);
		sprites.m_cornerBomb = Blank("CornerBomb", 5);
		sprites.m_colourBomb = Blank("ColourBomb", 5);
		sprites.m_multiplier = Blank("Multiplier", 6);
		sprites.m_bombCountdown = Blank("Countdown", 10);
		return sprites;
	}

	static Sprite[] Blank(string name, int count)
	{
		var sprites = new Sprite[count];
		// Runs from 0 to count minus 1; a count of zero gives an empty array.
		for (int i = 0; i < count; i++)
			sprites[i] = Placeholders.Sprite(name + i);
		return sprites;
	}

	/// <summary>
	/// The tile limits, a global object: the global GameManager and Match3Objectives find it by name,
	/// also outside a round (a dance bought on the map regenerates the objectives).
	/// </summary>
	public static void AddGlobalObjects(GameObject globalObjects)
	{
		TrainingScoreParameters score = Placeholders.Child<TrainingScoreParameters>(globalObjects, "TrainingScoreParameters");
		score.m_trainingTileLimits = score.gameObject.AddComponent<TileLimitBehaviour>();
		// One limits entry, with m_objInc 1 and m_minColours 1.
		score.m_trainingTileLimits.m_limits = new List<TilePopulationLimits> { new TilePopulationLimits { m_objInc = 1, m_minColours = 1 } };
		// Rehearsal uses the very same TileLimitBehaviour as training, so a change to one is a
		// change to both.
		score.m_rehearsalTileLimits = score.m_trainingTileLimits;

		// The fan level tables, found by name by every scene that reads a dance's level (their own defaults).
		GameObject fanLevels = Placeholders.Child(globalObjects, "FanLevelParameters");
		// The fans a fan level earns (a base and a step per level) and a show's judges' multiplier.
		FanLevelParameters fans = fanLevels.AddComponent<FanLevelParameters>();
		// Sets base fans 50, fans multiplier 10 and judge multiplier 1.
		Placeholders.Set(fans, "m_baseFans", 50);
		Placeholders.Set(fans, "m_fansMultiplier", 10);
		Placeholders.Set(fans, "m_judgeMultiplier", 1);
		// A dance's cards: the first comes with the game's progression, each later one at the next dance level.
		var unlocks = new DanceCardUnlockParameters.DanceCardUnlock[5];
		// The loop starts at 1, so element 0 keeps its default. Elements 1 to 4 unlock by dance
		// level equal to their index, so unlocks[3] unlocks at level 3.
		for (int i = 1; i < unlocks.Length; i++)
			unlocks[i] = new DanceCardUnlockParameters.DanceCardUnlock { m_unlockType = DanceCardUnlockParameters.UnlockType.ByDanceLevel, m_level = i };
		Placeholders.Set(fanLevels.AddComponent<DanceCardUnlockParameters>(), "m_unlocks", unlocks);
		// GemBucketScaling is added with no fields set.
		fanLevels.AddComponent<GemBucketScaling>();
	}

	/// <summary>
	/// The tables the objectives are chosen from: dance difficulties with one order
	/// list and one level, and the show's scoring (the fan level tables are global objects).
	/// </summary>
	public static void BuildLevelTables(GameObject root)
	{
		// The Sunday show parameters are added with no fields set.
		Placeholders.Child<SundayShowParameters>(root, "SundayShowParameters");

		DanceDifficulties difficulties = Placeholders.Child<DanceDifficulties>(root, "DanceDifficulties");
		DanceOrderList order = difficulties.gameObject.AddComponent<DanceOrderList>();
		// One DanceLevelProperties entry with default values.
		order.m_danceLevelProperties = new[] { new DanceLevelProperties() };
		// The threats are added to the order list once it exists.
		Match3ThreatsBuilder.AddLevelThreats(order);
		DanceDifficulty difficulty = difficulties.gameObject.AddComponent<DanceDifficulty>();
		// A single threshold, A1, mapped to that one order list.
		difficulty.m_difficultyLevels = new[] { new KeyValuePair<DanceDifficulty.StepThreshold, DanceOrderList>(DanceDifficulty.StepThreshold.A1, order) };
		// Training, rehearsal and the live show all share this one DanceDifficulty.
		difficulties.m_training = difficulties.m_rehearsal = difficulties.m_liveshow = difficulty;
	}
}
