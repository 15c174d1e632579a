// The map scene: its package and the scene switcher that its buttons call.
using UnityEngine;
using UnityEngine.SceneManagement;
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

		// ---- Leaderboard: the button that shows the player's weekly rank and opens the board ----
		LeaderboardButtonUpdater leaderboardButton = Placeholders.Child<LeaderboardButtonUpdater>(package.gameObject, "LeaderboardButtonUpdater");
		GameObject leaderboardButtonUI = Placeholders.Child(leaderboardButton.gameObject, "LeaderboardButton");
		Button button = leaderboardButtonUI.AddComponent<Button>();
		Placeholders.Wire(button.onClick, switcher, "SetLeaderboardNeedsBackButton", true);
		Placeholders.Wire(button.onClick, switcher, "SetLeaderboard", true);
		Placeholders.Set(leaderboardButton, "overallButtonUI", leaderboardButtonUI);
		Placeholders.Set(leaderboardButton, "positionText", Placeholders.Child<Text>(leaderboardButtonUI, "Position"));
		Placeholders.Set(leaderboardButton, "button", button);
		// ---- end of leaderboard ----

		Placeholders.Finish(scene);
	}
}
