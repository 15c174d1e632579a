// The live tutorial round's scene: the match-3 round's scene (Match3Scene.cs) with the tutorial's
// part of it (TutorialLiveRound.cs).
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Match3SceneLiveBuilder
{
	public static void Build(Scene scene)
	{
		Match3SceneBuilder.Build(scene, TutorialLiveRound.Add);
	}
}
