/*
 * Wrappers over the ScenePackageManager and GameManager singletons: direct scene switches, pushes
 * onto the next-scene stack that apply only for certain core loop types, routing to the dilemma
 * scenes, and GameManager flags. SwitchTo is the only wrapper that checks the manager and its
 * argument; the others call the singletons directly.
 */
using System.Collections.Generic;

using UnityEngine;

using Zenject;

using BRIBERO;

 

public class SwitchManagedScene : MonoBehaviour

{

	[Inject] private PlayerProfile m_playerProfile;

	[Inject] private AnalyticsHelper m_analyticsHelper;



	public void SwitchTo(string sceneName)

	{

		// Does nothing if the manager is missing or the name is null or empty.
		if (Singleton<ScenePackageManager>.Instance != null && !string.IsNullOrEmpty(sceneName))

		{

			Singleton<ScenePackageManager>.Instance.SwitchTo(sceneName);

		}

	}

	

	public void SwitchToNextScene()

	{

		Singleton<ScenePackageManager>.Instance.SwitchToNextScene();

	}

	

	public void PushNextScene(string sceneName)

	{

		Singleton<ScenePackageManager>.Instance.PushNextScene(sceneName);

	}

	

	public void ClearSceneStack()

	{

		Singleton<ScenePackageManager>.Instance.ClearSceneStack();

	}

	

	public void PushDilemmaSceneIfRequired()

	{

		DilemmaManager dilemmaManager = Singleton<DilemmaManager>.Instance;

		DilemmaInstance coreDilemma = dilemmaManager.m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop];

		// Today's core dilemma is due once enough core loops have begun; else the map's checks pick an
		// unanswered dilemma or one whose result is due. The scene pushed is the one that
		// RevisitCurrentDilemmaScreen opens.
		if (coreDilemma.GameDilemmaChoice == DilemmaInstance.GameDilemmaChoiceEnum.NotChosen && coreDilemma.GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.NotChosenYet

			&& Singleton<GameManager>.Instance.CoreLoopsBegunToday >= dilemmaManager.CoreLoopsTillCoreDilemma)

		{

			// Makes the core dilemma active, so the push below goes to its scene.
			dilemmaManager.ActiveDilemma = coreDilemma;

		}

		else if (dilemmaManager.DilemmaButtonOnMap() == Dilemma.DilemmaSource.None && dilemmaManager.DilemmaResultButtonOnMap() == Dilemma.DilemmaSource.None)

		{

			return;

		}

		// When the map checks found something, ActiveDilemma is used as already set; this method
		// does not pick it.
		DilemmaInstance instance = dilemmaManager.ActiveDilemma;

		// A dilemma that is not chosen, and whose state is not PlayerChosenResultToday, goes to
		// the choosing scene; any other goes to its own scene.
		this.PushNextScene(instance.GameDilemmaChoice == DilemmaInstance.GameDilemmaChoiceEnum.NotChosen && instance.GameDilemmaState != DilemmaInstance.GameDilemmaStateEnum.PlayerChosenResultToday ? "DilemmaChoosingScene" : instance.DilemmaSceneName);

	}

	

	public void PushCostumeSceneIfRequired()

	{

	}

	

	public void PushSceneOnTVShowDay(string sceneName)

	{

		// Uses the same test as PushSceneOnFullDanceShowLoop.
		if (Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)

		{

			this.PushNextScene(sceneName);

		}

	}

	

	public void PushSceneOnTrainingDay(string sceneName)

	{

		// True for every core loop type except FullDanceShow, so both training kinds count.
		if (Singleton<GameManager>.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow)

		{

			this.PushNextScene(sceneName);

		}

	}

	

	public void PushSceneOnSingleMoveTrainingLoop(string sceneName)

	{

		if (Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)

		{

			this.PushNextScene(sceneName);

		}

	}

	

	public void PushSceneOnFullDanceTrainingLoop(string sceneName)

	{

		if (Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)

		{

			this.PushNextScene(sceneName);

		}

	}

	

	public void PushSceneOnFullDanceShowLoop(string sceneName)

	{

		if (Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)

		{

			this.PushNextScene(sceneName);

		}

	}

	

	public void RevisitCurrentDilemmaScreen()

	{

		DilemmaInstance instance = Singleton<DilemmaManager>.Instance.ActiveDilemma;

		

		if (instance.GameDilemmaChoice == DilemmaInstance.GameDilemmaChoiceEnum.NotChosen && instance.GameDilemmaState != DilemmaInstance.GameDilemmaStateEnum.PlayerChosenResultToday)

		{

			Singleton<ScenePackageManager>.Instance.SwitchTo("DilemmaChoosingScene");

		}

		else

		{

			string dilemmaScene = instance.DilemmaSceneName;

			// A null scene name leaves the current scene in place.
			if (dilemmaScene != null)

			{

				Singleton<ScenePackageManager>.Instance.SwitchTo(dilemmaScene);

			}

		}

	}



	public void SetGatchaNeedsBackButton(bool needsOne)

	{

		Singleton<GameManager>.Instance.GatchaScreenNeedsBackButton = needsOne;

	}

	

	public void SetLeaderboard(bool active)

	{

		if (active)

		{

			SwitchTo("LeaderboardsScene");

		}

		else

		{

			// Closing the leaderboard goes back to MapScene and clears both LeaderboardScreenFrom
			// flags.
			SwitchTo("MapScene");

			Singleton<GameManager>.Instance.LeaderboardScreenFromDressingRoom = false;

			Singleton<GameManager>.Instance.LeaderboardScreenFromWardrobe = false;

		}

	}

	

	public void SetLeaderboardNeedsBackButton(bool needsOne)

	{

		Dictionary<string,object> eventData = new Dictionary<string,object>();

		// Sends enterLeaderboard with an empty payload on every call, whatever needsOne is.
		AnalyticsManager.Instance.SendAnalytics("enterLeaderboard", eventData);

		Singleton<GameManager>.Instance.LeaderboardScreenNeedsBackButton = needsOne;

	}

	

	public void SetReturnToProDancer(bool needto)

	{

		Singleton<GameManager>.Instance.RedRoomReturnToProDancer = needto;

	}

	

	public void SetReturnToCostumeDesigner(bool needto)

	{

		// The wardrobe visit count goes up on every call, whether needto is true or false.
		this.m_playerProfile.AnalyticsInfo.numWardrobeVisits++;

		Singleton<GameManager>.Instance.RedRoomReturnToCostumeDesigner = needto;

	}

	

}
