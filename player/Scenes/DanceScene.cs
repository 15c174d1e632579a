// The dancers' scene of each dance (DanceScene_QS ...), pulled in by the match-3 round: the dance
// control with the two dancers' animators, the dance camera and the judges.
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
		dance.m_femaleAnim = Placeholders.Child<Animator>(root, "Female");
		dance.m_maleAnim = Placeholders.Child<Animator>(root, "Male");
		dance.m_femaleRoot = dance.m_femaleAnim.transform;
		dance.m_maleRoot = dance.m_maleAnim.transform;
		Placeholders.Set(dance, "m_mainCamera", Placeholders.Child<Camera>(root, "DanceCamera"));
		JudgeActors judges = Placeholders.Child<JudgeActors>(root, "JudgeActors");
		judges.m_judgeRenderCamera = Placeholders.Child<Camera>(judges.gameObject, "JudgeCamera");
		judges.m_dancerRenderCamera = Placeholders.Child<Camera>(judges.gameObject, "DancerCamera");
		dance.m_judgeActors = judges;
		Placeholders.Finish(scene);
	}
}
