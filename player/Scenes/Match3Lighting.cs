// The round's stage lighting: LightDirector beside the board-to-stage swap (SceneSwapScript) whose
// states it follows, with its SceneLighting, the show light, the dress and jumbotron whose colours
// it reads and sets (blank materials), and the scene's transition in that switches it on. It takes
// the music's tempo from the music sync entry.
using UnityEngine;
using UnityEngine.Events;

public static class Match3Lighting
{
	public static void Add(SceneSwapScript swap, UnityEvent transitionIn)
	{
		GameObject go = swap.gameObject;
		go.AddComponent<SceneLighting>().m_fadeTime = 1f;
		LightDirector director = go.AddComponent<LightDirector>();
		director.m_showLight = Placeholders.Child(go, "ShowLight");
		director.m_showLight.SetActive(false);
		director.m_dress = Placeholders.Child<SkinnedMeshRenderer>(go, "Dress");
		director.m_dress.material = new Material((Shader)null);
		director.m_jumbtronMesh = Placeholders.Child<MeshRenderer>(go, "Jumbotron");
		director.m_jumbtronMesh.material = new Material((Shader)null);
		Placeholders.Wire(transitionIn, director, "OnTransitionIn");
	}
}
