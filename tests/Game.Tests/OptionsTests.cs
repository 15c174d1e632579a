using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void The_map_options_menu_opens_switches_the_language_and_closes()
	{
		using var env = new GameEnvironment();
		try
		{
			env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
				"tap OpenOptionsWindow.OpenOptionsWindowAction", "tap SetLanguage.ApplyLanguage");

			Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
			Assert.Equal("Paramètres", GameObject.Find("MapScene/OptionsCanvas/OptionsMenu/Title").GetComponent<Text>().text);
			env.Play("tap OptionsMenuScript.CloseOptionsMenuAction");
			Assert.Null(GameObject.Find("MapScene/OptionsCanvas/OptionsMenu"));
		}
		finally
		{
			LocalizationManager.ResetLanguage();
		}
	}
}
