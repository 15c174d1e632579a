// The dancers' scene of each dance (DanceScene_QS ...), pulled in by the match-3 round: the dance
// control with the two dancers' animators and their controller (blank clips of a second that
// return to the idle state), the dance camera with its attach nodes, and the judges.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class DanceSceneBuilder
{
	public static readonly string[] Names = { "DanceScene_QS", "DanceScene_AT", "DanceScene_JV", "DanceScene_SL", "DanceScene_CH", "DanceScene_VW", "DanceScene_PD", "DanceScene_CC", "DanceScene_RU" };

	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject root = package.gameObject;
		DanceControl dance = Placeholders.Child<DanceControl>(root, "DanceControl");
		dance.m_animListSpecials = new[] { "Special0", "Special1", "Special2", "Special3", "Special4" };
		dance.m_animListHalfStepSuffixes = new[] { "_Half" };
		dance.m_animListTrainingIdles = new[] { "TrainingIdle" };
		dance.m_animListFinishers = new[] { "Finisher" };
		dance.m_animListFillers = new[] { "Filler" };
		dance.m_animListIntros = new[] { "Intro" };
		dance.m_animListFlyThroughs = new[] { "FlyThrough" };
		dance.m_animListPostGameIn = new[] { "PostGameIn" };
		dance.m_trainingIdleFrequency = 10f;
		RuntimeAnimatorController controller = Controller(dance);
		dance.m_femaleAnim = Placeholders.Child<Animator>(root, "Female");
		dance.m_maleAnim = Placeholders.Child<Animator>(root, "Male");
		dance.m_femaleAnim.runtimeAnimatorController = dance.m_maleAnim.runtimeAnimatorController = controller;
		dance.m_femaleRoot = dance.m_femaleAnim.transform;
		dance.m_maleRoot = dance.m_maleAnim.transform;

		Camera camera = Placeholders.Child<Camera>(root, "DanceCamera");
		Placeholders.Set(dance, "m_mainCamera", camera);
		dance.m_animCameraNode = camera.transform;
		dance.m_cameraOrbitRoot = Placeholders.Child(root, "CameraOrbit").transform;
		dance.m_cameraOrbitEnd = Placeholders.Child(dance.m_cameraOrbitRoot.gameObject, "End").transform;
		dance.m_cameraSceneAttachNode = Placeholders.Child(root, "CameraSceneNode").transform;
		dance.m_cameraAnimAttachNodes = Enumerable.Range(0, 3).Select(i => Placeholders.Child(root, "CameraBone" + i).transform).ToArray();

		JudgeActors judges = Placeholders.Child<JudgeActors>(root, "JudgeActors");
		judges.m_judgeRenderCamera = Placeholders.Child<Camera>(judges.gameObject, "JudgeCamera");
		judges.m_dancerRenderCamera = Placeholders.Child<Camera>(judges.gameObject, "DancerCamera");
		dance.m_judgeActors = judges;
		Match3LiveShow.AddToDanceScene(root, dance, judges);
		Placeholders.Finish(scene);
	}

	/// <summary>The dancers' controller: the idle state (which tells DanceEnterIdle), and a state for each animation the lists name, back to idle at its end.</summary>
	static RuntimeAnimatorController Controller(DanceControl dance)
	{
		var controller = new RuntimeAnimatorController { name = "Dancers" };
		AnimatorState idle = controller.AddState("Idle", 1f);
		idle.AddStateMachineBehaviour<DanceEnterIdle>();
		var names = dance.m_animListSpecials.SelectMany(s => dance.m_animListHalfStepSuffixes.Select(h => s + h)).Concat(dance.m_animListSpecials)
			.Concat(dance.m_animListTrainingIdles).Concat(dance.m_animListFinishers).Concat(dance.m_animListFillers).Concat(dance.m_animListIntros).Concat(dance.m_animListFlyThroughs).Concat(dance.m_animListPostGameIn);
		foreach (string name in names)
			controller.AddState(name, 1f).AddTransition(idle, true);
		return controller;
	}
}
