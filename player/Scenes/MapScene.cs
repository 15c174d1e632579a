// The map scene: its package and the scene switcher that its buttons call.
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

		Placeholders.Finish(scene);
	}
}
