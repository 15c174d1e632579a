using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DilemmaTests
{
	static readonly string[] ToTheMap = { "scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene" };

	static string TextAt(string path)
	{
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void The_days_dilemma_opens_from_the_map_and_a_choice_shows_its_result_and_adds_its_fans()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);

		env.Play("tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene DilemmaScene");
		Assert.Equal("A rival spills her drink on your dress just before the rehearsal.", TextAt("DilemmaScene/DilemmaScreen/DilemmaText"));
		Assert.Equal("Demand an apology", TextAt("DilemmaScene/DilemmaScreen/ChoiceB/Label"));
		Assert.Null(GameObject.Find("DilemmaScene/DilemmaScreen/Result"));

		env.Play("tap DilemmaScreenScript.OnChoiceAClicked", "frames 30");
		Assert.Equal("The crowd loves your good humour.", TextAt("DilemmaScene/DilemmaScreen/Result/ResultText"));
		Assert.Equal("+50 fans", TextAt("DilemmaScene/DilemmaScreen/Result/Rewards/RewardRow(Clone)"));
		Assert.Equal(DilemmaInstance.GameDilemmaStateEnum.Complete, DilemmaManager.Instance.ActiveDilemma.GameDilemmaState);
		lock (env.Server.Sync)
			Assert.Equal(50, env.Server.Profiles.Values.Single().Fans);

		env.Play("tap DilemmaScreenScript.OkPressed", "tap SwitchManagedScene.SwitchToNextScene", "scene MapScene",
			"tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene MapScene");
		Assert.Equal("MapScene", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
	}
}
