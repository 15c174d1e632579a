// The live show (a round of the full dance show loop): in the round's scene, the presenter's intro
// that opens the round, the dress boosts that hand input to the board, the flash from the board to
// the stage and the show's end; in the dance scene, the dance replay's animations and music, the
// judges and the judges' score screen (JudgeScreenManager).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Match3LiveShow
{
	/// <summary>The round's part: called by the round's builder once the scene swap is built.</summary>
	public static void Add(GameObject root, Match3Script match3, SceneSwapScript swap)
	{
		SwitchManagedScene switcher = root.GetComponentInChildren<SwitchManagedScene>(true);
		CoreTopPanelScript panel = match3.m_topPanelScript;
		match3.m_finishGameEvent = new UnityEvent();
		Scoring(root.GetComponentInChildren<SundayShowParameters>(true));
		Placeholders.Set(panel, "m_danceLogoRoot", Placeholders.Child(panel.gameObject, "DanceLogo"));

		// The flash from the board to the stage: the bloom's curves and the lens flare.
		swap.m_lensFlareObj = Placeholders.Child(swap.gameObject, "LensFlare");
		swap.m_lensFlareObj.SetActive(false);
		swap.m_thresholdCurveToWhite = swap.m_thresholdCurveFromWhite = swap.m_intensityCurveToWhite = swap.m_intensityCurveFromWhite = swap.m_cameraToFullScreenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		// The live show's intro, shown as the round transitions in: the presenter's lines, then the objectives' swoosh.
		GameObject intro = swap.m_liveShowTutorial;
		ConversationScript conversation = TutorialLiveRound.Conversation(intro, "LiveShowConversation");
		ConversationState judges = TutorialLiveRound.State(conversation, "Judges", "Presenter", "Tonight the judges score your dance. Every move you match is danced in the show!", "Let's dance!",
			(conversation, "ConverationClose", null), (panel, "ShowSwooshLiveShow", null), (intro, "SetActive", false));
		conversation.m_startingState = TutorialLiveRound.State(conversation, "Welcome", "Presenter", "Welcome to the live show!", "Who's judging?",
			(conversation, "ConversationChangeState", judges));
		ConversationActions actions = intro.AddComponent<ConversationActions>();
		EventsOnEnable onEnable = intro.AddComponent<EventsOnEnable>();
		onEnable.m_onEnableEvent = new UnityEvent();
		Placeholders.Wire(onEnable.m_onEnableEvent, actions, "BeginConversation", conversation);

		DressBoosts(root.GetComponentInChildren<Match3DressBoosts>(true));

		// The show's judge meters (the star objectives' judge template): each matched move raises the judge's happiness.
		DanceStepObjective judge = panel.m_danceObjective.m_referenceStarObjective.m_referenceJudgeObjective;
		Placeholders.Set(judge, "m_happinessSlider", Placeholders.Child<Slider>(judge.gameObject, "Happiness"));

		// Past the judges, the show goes on to the leaderboards, where its fans land.
		DanceShowScript show = root.GetComponentInChildren<DanceShowScript>(true);
		show.m_danceCompleteEvent = new UnityEvent();
		Placeholders.Wire(show.m_danceCompleteEvent, switcher, "SwitchTo", "LeaderboardsScene");
	}

	/// <summary>The dress boosts shown after the objectives: the spinning dress with its populator (no booster icons) and camera.</summary>
	static void DressBoosts(Match3DressBoosts boosts)
	{
		GameObject go = boosts.gameObject;
		boosts.m_spinnyRootObject = Placeholders.Child(go, "SpinnyDress");
		boosts.m_spinnyRootObject.AddComponent<CanvasGroup>();
		boosts.m_enableDisableObjects = new[] { boosts.m_spinnyRootObject };
		boosts.m_camera = Placeholders.Child<Camera>(go, "DressCamera");
		boosts.m_dress = Placeholders.Child(boosts.m_spinnyRootObject, "Dress");
		boosts.m_boosterIcons = new List<GameObject>();
		boosts.m_dressBonusIcons = new Dictionary<CostumeBonusType, Sprite>();
		boosts.m_specialBombIcons = new List<Sprite>();
		boosts.m_flightTime = boosts.m_fadeTime = 0.5f;
		DressPopulatorSupport support = Placeholders.Child<DressPopulatorSupport>(go, "DressPopulator");
		support.gameObject.AddComponent<I2Tags>();
		support.m_populator = support.gameObject.AddComponent<DressStringPopulator>();
		support.m_labels = new DressStringPopulator.DressLabels { m_boosterIcons = new List<GameObject>() };
		boosts.m_dressPopulatorSupport = support;
	}

	/// <summary>The dance scene's part: the show's animations and music, and the judges with their score screen.</summary>
	public static void AddToDanceScene(GameObject root, DanceControl dance, JudgeActors judges)
	{
		dance.m_animListStumbles = new[] { "Stumble" };
		dance.m_animListResultsSequence = new[] { "ResultsSequence" };
		dance.m_animListResultsReactGood = new[] { "ReactGood" };
		dance.m_animListResultsReactNeutral = new[] { "ReactNeutral" };
		dance.m_animListResultsReactBad = new[] { "ReactBad" };
		dance.m_animListResultsPaddleReactGood = new[] { "PaddleReactGood" };
		dance.m_animListResultsPaddleReactBad = new[] { "PaddleReactBad" };
		RuntimeAnimatorController controller = dance.m_femaleAnim.runtimeAnimatorController;
		AnimatorState idle = controller.states.First(s => s.name == "Idle");
		foreach (string name in new[] { "Stumble", "ResultsSequence", "ReactGood", "ReactNeutral", "ReactBad", "PaddleReactGood", "PaddleReactBad" })
			controller.AddState(name, 1f).AddTransition(idle, true);

		// Where the couple starts the show, for each dance.
		foreach (string field in new[] { "QS", "AT", "JIVE", "Charleston", "VWaltz", "VWaltzAlt", "PasoDoble", "ChaCha", "Rumba" })
			Placeholders.Set(dance, "m_showStartPosition" + field, Placeholders.Child(root, "ShowStart" + field).transform);

		// The music (the rounds', the menu's and the show's), the show's tracks starting with their intro.
		RepetitivePreventScript sound = MapMusic.SoundManager(root);
		dance.m_sundayMusicIntro = new Dictionary<string, float>();
		dance.m_sundayDanceIntro = new Dictionary<DanceScript.DanceType, float>();
		foreach (DanceScript.DanceType type in System.Enum.GetValues(typeof(DanceScript.DanceType)))
		{
			string track = sound.m_musicSundayList[type][0].m_MusicName;
			dance.m_sundayMusicIntro[track] = 1f;
			dance.m_sundayDanceIntro[type] = 1f;
		}
		AudioStartCore audio = Placeholders.Child<AudioStartCore>(root, "AudioStartCore");
		EventsOnEnable onStart = audio.gameObject.AddComponent<EventsOnEnable>();
		onStart.m_onStartEvent = new UnityEvent();
		Placeholders.Wire(onStart.m_onStartEvent, audio, "StartCoreMusic");
		Placeholders.Set(dance, "m_audioStartCore", audio);
		dance.m_crowdAudioObject = Placeholders.Child(root, "Crowd");

		// The judges' score screen: each judge's score, the total and the new fans.
		GameObject screen = Placeholders.Child(root, "JudgeScreen");
		screen.AddComponent<Canvas>();
		JudgeScreenManager scores = screen.AddComponent<JudgeScreenManager>();
		var judgeTexts = new List<JudgeScreenManager.Judge>();
		for (int i = 0; i < 4; i++)
			judgeTexts.Add(new JudgeScreenManager.Judge { m_judgeScoreTxt = Placeholders.Child<Text>(screen, "Judge" + i + "Score") });
		Placeholders.Set(scores, "m_judges", judgeTexts);
		Placeholders.Set(scores, "m_totalScoreText", Placeholders.Child<Text>(screen, "TotalScore"));
		Placeholders.Set(scores, "m_newFansText", Placeholders.Child<Text>(screen, "NewFans"));
		dance.m_sundayJudgeScript = judges.m_sundayJudgeScript = scores;

		// The four judges: their animators, comments and camera nodes, the comment popup and the fast forward button.
		judges.m_mainCamera = Placeholders.Child<Camera>(judges.gameObject, "JudgesMainCamera");
		judges.m_mainCamera.gameObject.AddComponent<LightingRigOverride>();
		judges.m_dynamicJudgeLighting = Placeholders.Child(judges.gameObject, "JudgeLighting");
		judges.m_dancerCameraAttachNode = Placeholders.Child(judges.gameObject, "DancerCameraNode").transform;
		judges.m_judgeCommentRoot = Placeholders.Child(screen, "Comment");
		judges.m_judgeCommentName = Placeholders.Child<Text>(judges.m_judgeCommentRoot, "Name");
		judges.m_judgeCommentText = Placeholders.Child<Text>(judges.m_judgeCommentRoot, "Text");
		judges.m_judgeCommentText2 = Placeholders.Child<Text>(judges.m_judgeCommentRoot, "Text2");
		judges.m_fastForwardButton = Placeholders.Child<Button>(screen, "FastForward");
		Placeholders.Set(judges, "m_judgeCommentLength", 1f);
		Placeholders.Set(judges, "m_commentWait", 0.5f);
		judges.m_judgeScorePaddles = new Transform[0];
		judges.m_judgeActors = new List<JudgeActors.JudgeActor>();
		string[] names = { "Jackie", "Goodwin", "Ashlyn", "Laurent" };
		foreach (string name in names)
		{
			GameObject judge = Placeholders.Child(judges.gameObject, name);
			JudgeScoreComments comments = judge.AddComponent<JudgeScoreComments>();
			comments.m_performanceToStrings = new[] { new JudgeScoreComments.PerformanceToStrings { m_danceLevelStrings = new[] {
				new JudgeScoreComments.DanceLevelStrings { m_lowPerformance = 0f, m_commentTerms = new[] { "Keep practising!" } },
				new JudgeScoreComments.DanceLevelStrings { m_lowPerformance = 0.5f, m_happy = true, m_commentTerms = new[] { "What a performance!" } } } } };
			judges.m_judgeActors.Add(new JudgeActors.JudgeActor
			{
				m_animator = Placeholders.Child<Animator>(judge, "Model"), m_nameTerm = name, m_scoreComments = comments,
				m_secondComment = judge.AddComponent<JudgeSecondCommentScript>(),
				m_commentPosition = Placeholders.Child(judge, "CommentPosition"), m_paddleAttachNode = Placeholders.Child(judge, "Paddle").transform,
				m_cameraAttachNode = Placeholders.Child(judge, "CameraNode").transform,
			});
		}
	}

	/// <summary>The show's scoring (SundayShowParameters): judge scores from 1 to 10 along the judge's happiness.</summary>
	static void Scoring(SundayShowParameters parameters)
	{
		parameters.m_performanceToPoints = new[] { new SundayShowParameters.PerformanceToPoints { m_performanceToPoints = AnimationCurve.Linear(0f, 1f, 1f, 10f) } };
	}
}
