using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial's steps after the first round, as a new player meets them.</summary>
public class TutorialTests
{
	[Fact]
	public void A_restart_after_the_wardrobe_resumes_at_the_pro_dancers_step_which_her_button_moves_on()
	{
		using var env = new GameEnvironment();
		// Past the first round (its results' tutorial event), the name chosen, the wardrobe opened and an item tried on.
		env.Play("scene Match3SceneLive", "tap FtueScene.TriggerIncrementSubState", "scene MapScene", "frames 5",
			"tap ConversationOptionPanel.OnClickListener", "tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName", "frames 5",
			"tap ConversationOptionPanel.OnClickListener", "click MapScene/WardrobeButton", "scene WardrobeScene", "frames 5",
			"tap ConversationOptionPanel.OnClickListener", "tap WardrobeContentPopulator.ShowHairStyles",
			"click WardrobeScene/WardrobeUI/Wardrobe/HairPanel/List/HairItem_1", "frames 5");
		Assert.Equal(FtueStoreState.FTUEState.TrainingIntro, FtueStoreState.GetSuperState());

		env.Restart();
		env.Play("scene MapScene", "frames 5");
		Assert.Equal(FtueStoreState.FTUEState.TrainingIntro, FtueStoreState.GetSuperState());
		// Her line, written out on the conversation's panel.
		Text line = GameObject.Find("MapScene/FtueSceneManager/ProDancerConversation/Popup/Top/ProDancerConversationTopPanel(Clone)/Body/BodyText").GetComponent<Text>();
		Assert.True(EngineLoop.RunUntil(() => line.text == "I'm your pro dancer. Come to the red room and train with me!", 300), line.text);
		Assert.NotNull(GameObject.Find("MapScene/RedRoom/ProDancerButton/FtuePointer"));

		env.Play("tap ConversationOptionPanel.OnClickListener", "click MapScene/RedRoom/ProDancerButton", "frames 5");
		Assert.Equal(FtueStoreState.FTUEState.TrainingIntroProDancer, FtueStoreState.GetSuperState());
		Assert.NotNull(GameObject.Find("MapScene/RedRoom/ProDancerPopup/ChoicePanel/TrainingPanel/TrainingButton/FtuePointer"));
		lock (env.Server.Sync)
			Assert.Equal("TrainingIntroProDancer", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
	}
}
