// The tutorial's state scene: FtueStoreState with its super state sequence. The splash scene
// requires it as a permanent scene, so it loads once the profile is synced (its Start reads the
// profile's state, and the boot runs with no tutorial state) and stays from then on.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class TutorialStateSceneBuilder
{
	public const string Name = "TutorialStateScene";

	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		// Entry i describes state i; each state leads to the next one of the tutorial, and End
		// stays. The live tutorial round and the tutorial's live show are not checkpoints: quitting one
		// starts it again.
		FtueStoreState ftue = Placeholders.Child<FtueStoreState>(package.gameObject, "FtueStoreState");
		var states = (FtueStoreState.FTUEState[])Enum.GetValues(typeof(FtueStoreState.FTUEState));
		ftue.SuperStateSequence = states.Select(state => new FtueStoreState.SuperState
		{
			m_state = state,
			m_nextState = state >= FtueStoreState.FTUEState.End ? FtueStoreState.FTUEState.End : state + 1,
			m_saved = state != FtueStoreState.FTUEState.Match3Intro && state != FtueStoreState.FTUEState.LiveShowPlaying,
		}).ToArray();
		Placeholders.Finish(scene);
	}
}
