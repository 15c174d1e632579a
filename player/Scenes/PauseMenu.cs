// The round's pause menu (PauseScript): it hides itself at start and opens when the top panel's
// pause button raises PauseGame; its resume button closes it.
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public static class PauseMenuBuilder
{
	public static void Add(GameObject root)
	{
		GameObject menu = Placeholders.Child(root, "PauseMenu");
		PauseScript pause = menu.AddComponent<PauseScript>();
		Placeholders.Child<Text>(menu, "Title").gameObject.AddComponent<Localize>().mTerm = "PAUSE_TITLE";
		GameObject resume = Placeholders.Child<Text>(menu, "ResumeButton").gameObject;
		resume.AddComponent<Localize>().mTerm = "PAUSE_RESUME";
		Placeholders.Wire(resume.AddComponent<Button>().onClick, pause, "ClosePauseMenu");
	}
}
