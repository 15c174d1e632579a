using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Match3MovesOfferTests
{
	const string Offer = "Match3SceneTraining/BuyMoreMoves/Popup";

	/// <summary>A training round from the map (seeded: the same board whatever ran before), played until its moves run out and the offer opens.</summary>
	static Match3Script OutOfMoves(GameEnvironment env)
	{
		env.Play("scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "tap DevOptionsMenu.CloseDevMenu",
			"random 1", "tap DevDebugFunctions.LoadTrainingScene", "scene Match3SceneTraining", "frames 200");
		Match3Script match3 = Match3Script.Instance;
		for (int i = 0; i < 40 && match3.m_topPanelScript.GetMovesRemaining() > 0; i++)
			env.Play(Match3Tests.Swipe(true), "frames 100");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Offer) != null, 6000));
		// No advert is ever ready: the offer hides its advert option.
		Assert.Null(GameObject.Find(Offer + "/WatchAdButton"));
		Assert.Equal(100, Gems(env));
		return match3;
	}

	static int Gems(GameEnvironment env)
	{
		lock (env.Server.Sync)
			return env.Server.Profiles.Values.Single().HardCurrency;
	}

	[Fact]
	public void Out_of_moves_five_more_bought_with_gems_on_the_server_and_the_round_goes_on_then_too_few_gems_show_the_not_enough_panel()
	{
		using var env = new GameEnvironment();
		Match3Script match3 = OutOfMoves(env);
		Assert.Equal("50", GameObject.Find(Offer + "/Cost").GetComponent<Text>().text);

		env.Play("click " + Offer + "/BuyButton", "frames 60");
		Assert.Equal(50, Gems(env));
		Assert.Null(GameObject.Find(Offer));
		Assert.Equal(5, match3.m_topPanelScript.GetMovesRemaining());
		env.Play("frames 100", Match3Tests.Swipe(true), "frames 100");
		// The swipe takes a move (a Move Bomb whose countdown ends may take more).
		Assert.True(match3.m_topPanelScript.GetMovesRemaining() < 5);

		// Out of moves again, the next five cost 100 gems, more than the 50 left: Buy opens the not-enough-currency panel.
		for (int i = 0; i < 20 && match3.m_topPanelScript.GetMovesRemaining() > 0; i++)
			env.Play(Match3Tests.Swipe(true), "frames 100");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Offer) != null, 6000));
		// It offers the gem pack, which its cancel names.
		env.Play("click " + Offer + "/BuyButton", "frames 5", "click " + Offer + "/PurchasePanels/NotEnoughCurrencyPanel/CancelButton");
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "insufficientFundsExit" && (string)e.Parameters["pack_offered"] == "500");
		Assert.Equal(50, Gems(env));
	}

	[Fact]
	public void Declining_the_offer_ends_the_round_with_its_results_then_the_map()
	{
		using var env = new GameEnvironment();
		OutOfMoves(env);
		env.Play("click " + Offer + "/NoThanksButton");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Match3SceneTraining/Results/Objectives") != null, 300));
		env.Play("scene MapScene");
		Assert.Equal(100, Gems(env));
	}
}
