/*
 * Passes the scene name and the label "SwitchScene" to BratazoHelper.VisitScreen, then loads the
 * scene by name with SceneManager.LoadScene, whose default mode replaces the open scenes.
 */
using UnityEngine;

public class SwitchScene : MonoBehaviour
{
	public void SwitchTo(string sceneName)
	{
		SeldeVik.BratazoHelper.VisitScreen(sceneName, "SwitchScene");
		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
	}
}
