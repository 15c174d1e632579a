// The match-3 round's scenes (Match3Scene, Match3SceneLive, Match3SceneTraining): the board with
// Match3Script and its settings, the match-3 camera, the level tables that the objectives are
// chosen from, and the round's panels.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Match3SceneBuilder
{
	/// <summary>The round's scene; tutorial adds what a scene's tutorial holds, else an FtueScene with no states.</summary>
	public static void Build(Scene scene, System.Action<GameObject> tutorial = null)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		Placeholders.Child<SwitchManagedScene>(root, "SceneSwitcher");
		BuildLevelTables(root);
		Placeholders.Child<ObjectiveFunctions>(root, "ObjectiveFunctions");
		if (tutorial != null)
			tutorial(root);
		else
			Placeholders.Child<FtueScene>(root, "FtueScene").m_StateNodeList = new FtueScene.StateNode[0];
		// The dancers' scene of the round's dance is pulled in with the round.
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = "<DANCE_ANIMS_SCENE>", m_priority = ScenePackage.PriorityType.RequiredByCurrent,
			m_neededInTraining = true, m_neededInRehearsal = true, m_neededInLiveShow = true } };

		// The board wakes when the round's scenes are in and the scene transitions in.
		GameObject board = Placeholders.Child(root, "Match3");
		board.SetActive(false);
		var transitionIn = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(transitionIn, board, "SetActive", true);
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		Match3Script match3 = board.AddComponent<Match3Script>();
		match3.m_ftueHasMovesLimit = true;
		match3.m_characterData = ScriptableObject.CreateInstance<CharacterCustomisationData>();
		match3.m_characterData.m_clothes = new ClothingDataOp();
		BoardLifeParameters life = board.AddComponent<BoardLifeParameters>();
		life.m_hintDelay = 5f;
		life.m_hintDelayFtue = 3f;
		foreach (string curve in new[] { "m_swapTileCurve", "m_shrinkTileCurve", "m_bombReactionCurve", "m_mergeCurve", "m_tileSwapFailCurve", "m_tileSwapHintCurve", "m_dressBonusLandsCurve", "m_curveParticlePositionLerp" })
			Placeholders.Set(life, curve, AnimationCurve.Linear(0f, 0f, 1f, 1f));

		Camera camera = Placeholders.Child<Camera>(root, "Match3Camera");
		camera.orthographic = true;
		camera.orthographicSize = 12f;
		camera.transform.position = new Vector3(0f, 0f, -10f);
		match3.m_match3Camera = camera;
		match3.m_gridContainer = Placeholders.Child(board, "GridContainer");
		match3.m_referenceTile = Tile(board);
		match3.m_spriteReference = Sprites(board);
		match3.m_match3Threats = board.AddComponent<Match3Threats>();
		match3.m_match3Threats.m_threats = new List<Threat>();

		ParticleEffectManager particles = Placeholders.Child<ParticleEffectManager>(root, "ParticleEffectManager");
		particles.m_boardLifeParameters = life;
		particles.m_particleCamera = Placeholders.Child<Camera>(particles.gameObject, "ParticleCamera");
		particles.m_match3ParticleCamera = camera;
		particles.m_tileColours = new[] { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta };
		particles.m_referenceParticles = new Dictionary<ParticleEffectManager.EffectType, ParticleEffectManager.EffectData>();
		foreach (ParticleEffectManager.EffectType type in System.Enum.GetValues(typeof(ParticleEffectManager.EffectType)))
			particles.m_referenceParticles[type] = new ParticleEffectManager.EffectData { m_gameObject = Effect(type.ToString()) };
		match3.m_particleEffectManager = particles;
		BuildPanel(root, match3, particles);

		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The round's top panel: the moves counter, the tile objectives (a card template), the dance's
	/// star objectives (templates), the title swoosh that hands input to the board, the dress
	/// boosts and the end of the round.
	/// </summary>
	static void BuildPanel(GameObject root, Match3Script match3, ParticleEffectManager particles)
	{
		GameObject canvas = Placeholders.Child(root, "Canvas");
		canvas.AddComponent<Canvas>();
		CoreTopPanelScript panel = Placeholders.Child<CoreTopPanelScript>(canvas, "TopPanel");
		GameObject top = panel.gameObject;
		panel.m_match3 = match3;
		panel.m_particleEffectManager = particles;
		panel.m_cardBackgroundColours = new List<Color> { Color.red, Color.yellow, Color.green, Color.blue, Color.magenta };
		Placeholders.Set(panel, "m_uiCamera", Placeholders.Child<Camera>(top, "UICamera"));
		Placeholders.Set(panel, "m_spinnyDressCamera", Placeholders.Child<Camera>(top, "DressCamera"));
		Placeholders.Set(panel, "m_fansBucket", Placeholders.Child(top, "FansBucket"));
		Placeholders.Set(panel, "m_showExtraMovesContainer", Placeholders.Child(top, "ExtraMoves"));
		panel.m_rehearsalFansUI = Placeholders.Child(top, "RehearsalFans");
		panel.m_rehearsalFansText = Placeholders.Child<Text>(panel.m_rehearsalFansUI, "Text");
		panel.m_dressFansMultiplierUI = Placeholders.Child(top, "DressFansMultiplier");
		panel.m_dressFansMultiplierText = Placeholders.Child<Text>(panel.m_dressFansMultiplierUI, "Text");

		Match3MovesScript moves = Placeholders.Child<Match3MovesScript>(top, "Moves");
		panel.m_movesScript = moves;
		Placeholders.Set(moves, "m_movesUI", moves.gameObject);
		Placeholders.Set(moves, "m_movesText", Placeholders.Child<Text>(moves.gameObject, "MovesText"));
		GameObject extra = Placeholders.Child(moves.gameObject, "ExtraMoves");
		Placeholders.Set(moves, "m_extraMovesUI", extra);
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
		Placeholders.Set(swoosh, "m_swooshInSpeed", 4f);
		Placeholders.Set(swoosh, "m_swooshOutSpeed", 4f);
		Placeholders.Set(swoosh, "m_overlayFadeSpeed", 2f);
		Placeholders.Set(swoosh, "m_swooshDelay", 0.5f);
		Placeholders.Set(swoosh, "m_swooshObjectivesDelay", 0.5f);

		Match3DressBoosts boosts = Placeholders.Child<Match3DressBoosts>(canvas, "DressBoosts");
		boosts.m_match3Script = match3;
		Match3EndGame endGame = Placeholders.Child<Match3EndGame>(canvas, "EndGame");
		endGame.m_match3Script = match3;
		endGame.m_coreTopPanelScript = panel;
		match3.m_topPanelScript = panel;
		match3.m_match3EndGame = endGame;
	}

	/// <summary>The card of one tile objective: its count and the images the card sets.</summary>
	static StepTilesObjective TileObjective(GameObject parent, Match3Script match3)
	{
		StepTilesObjective card = Placeholders.Child<StepTilesObjective>(parent, "TileObjective");
		GameObject go = card.gameObject;
		card.m_Match3Script = match3;
		card.m_images = go.AddComponent<ObjectiveImages>();
		card.m_images.m_objectiveImages = new Dictionary<GameManager.CoreLoopObjectiveType, Sprite>();
		foreach (GameManager.CoreLoopObjectiveType type in System.Enum.GetValues(typeof(GameManager.CoreLoopObjectiveType)))
			card.m_images.m_objectiveImages[type] = Placeholders.Sprite();
		card.m_visibleObject = Placeholders.Child<Image>(go, "Visible").gameObject;
		card.m_descriptionText = Placeholders.Child<Text>(go, "Description");
		card.m_countText = Placeholders.Child<Text>(go, "Count");
		card.m_objectiveImage = Placeholders.Child<Image>(go, "Image");
		card.m_completeTick = Placeholders.Child<Image>(go, "Tick");
		card.m_boosterFlareImage = Placeholders.Child<Image>(go, "BoosterFlare");
		card.m_button = go.AddComponent<Button>();
		card.m_sparkleOverlay = Placeholders.Child(go, "Sparkle");
		card.m_ftueFinger = Placeholders.Child(go, "FtueFinger");
		card.m_ftueFinger.SetActive(false);
		card.m_normalFinger = Placeholders.Child(go, "Finger");
		card.m_normalFinger.SetActive(false);
		Placeholders.Set(card, "m_objectiveReadyAnim", go.AddComponent<Animator>());
		return card;
	}

	/// <summary>A star objective of the dance, with its step objective and star templates.</summary>
	static DanceStarObjective StarObjective(GameObject parent)
	{
		DanceStarObjective star = Placeholders.Child<DanceStarObjective>(parent, "StarObjective");
		GameObject go = star.gameObject;
		star.m_referenceStar = Placeholders.Child<Image>(go, "Star");
		star.m_text = Placeholders.Child<Text>(go, "Multiplier");
		star.m_tick = Placeholders.Child<Image>(go, "Tick");
		DanceStepObjective step = Placeholders.Child<DanceStepObjective>(go, "StepObjective");
		step.m_visibleObject = Placeholders.Child<Image>(step.gameObject, "Visible").gameObject;
		step.m_descriptionText = Placeholders.Child<Text>(step.gameObject, "Description");
		step.m_countText = Placeholders.Child<Text>(step.gameObject, "Count");
		step.m_objectiveImage = Placeholders.Child<Image>(step.gameObject, "Image");
		step.m_completeTick = Placeholders.Child<Image>(step.gameObject, "Tick");
		step.m_disableInReplay = new List<GameObject>();
		star.m_referenceStepObjective = step;
		return star;
	}

	/// <summary>An effect's prefab: blank, made once.</summary>
	static GameObject Effect(string name)
	{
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
		tile.SetActive(false);
		return renderer;
	}

	static Match3Sprites Sprites(GameObject board)
	{
		Match3Sprites sprites = board.AddComponent<Match3Sprites>();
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
		score.m_trainingTileLimits.m_limits = new List<TilePopulationLimits> { new TilePopulationLimits { m_objInc = 1, m_minColours = 1 } };
		score.m_rehearsalTileLimits = score.m_trainingTileLimits;

		// The fan level tables, found by name by every scene that reads a dance's level (their own defaults).
		GameObject fanLevels = Placeholders.Child(globalObjects, "FanLevelParameters");
		fanLevels.AddComponent<FanLevelParameters>();
		fanLevels.AddComponent<DanceCardUnlockParameters>();
		fanLevels.AddComponent<GemBucketScaling>();
	}

	/// <summary>
	/// The tables the objectives are chosen from: dance difficulties with one order
	/// list and one level, and the show's scoring (the fan level tables are global objects).
	/// </summary>
	public static void BuildLevelTables(GameObject root)
	{
		Placeholders.Child<SundayShowParameters>(root, "SundayShowParameters");

		DanceDifficulties difficulties = Placeholders.Child<DanceDifficulties>(root, "DanceDifficulties");
		DanceOrderList order = difficulties.gameObject.AddComponent<DanceOrderList>();
		order.m_danceLevelProperties = new[] { new DanceLevelProperties() };
		DanceDifficulty difficulty = difficulties.gameObject.AddComponent<DanceDifficulty>();
		difficulty.m_difficultyLevels = new[] { new KeyValuePair<DanceDifficulty.StepThreshold, DanceOrderList>(DanceDifficulty.StepThreshold.A1, order) };
		difficulties.m_training = difficulties.m_rehearsal = difficulties.m_liveshow = difficulty;
	}
}
