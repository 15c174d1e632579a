/*
 * Holds the runtime state of the current dilemma, reached through DilemmaManager. It records the
 * chosen dilemma, a per-day game state, the player's choice and the index of the result that
 * choice produced. Choosing sets the state and selects a result by weighted random or by microgame
 * outcome. A delayed result is moved to due by StartOfNewDay and finished by ApplyDelayedResult.
 * Applying grants fans through the leaderboard API and energy through the player profile, each
 * followed by an analytics event.
 */
using UnityEngine;

using BRIBERO;

using System;
using System.Collections.Generic;
using Zenject;

public class DilemmaInstance
{
	[Inject]
	private PlayerProfile m_playerProfile;

	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboards;

	[Inject]
	private AnalyticsHelper m_analyticsHelper;

	public Dilemma.DilemmaSource m_source;
	// If we're in the core loop this is the commutally chosen dilemma. If we're in the red room this is just the npc dilemma.
	public Dilemma m_dailyDilemma;

	//GameDilemmaChoice
	public enum GameDilemmaChoiceEnum
	{
		NoDilemmaToday,
		NotChosen,
		Chosen
    }

	public GameDilemmaChoiceEnum GameDilemmaChoice
	{
		get;
		set;
	}

	//GameDilemmaState
	public enum GameDilemmaStateEnum
	{
		NotChosenYet,
		GameChosenPlayerNot,
		PlayerChosenResultTomorrow,
		PlayerChosenResultToday,
		Complete
	}
	public GameDilemmaStateEnum GameDilemmaState
	{
		get;
		set;
	}

	// If providing a ChoiceRandomiserType this will override the setting in the individual choice.
	public Dilemma.ChoiceRandomiserType ForceDilemmaRandomiserType
	{
		get;
		set;
	}

	public string DilemmaSceneName
	{
		get;
		set;
	}

	//PlayerDilemmaChoice

	public enum PlayerDilemmaChoice
	{
		NotChosenYet,
		ButtonA,
		ButtonB,
		NoChoice
	}

	public PlayerDilemmaChoice PlayerDilemmaChoiceMade
	{
		get;
		set;
	}

	public int PlayerDilemmaResult
	{
		get;
		set;
	}

	// The dance move performed for the dilemma
	public DanceScript.MoveType DanceMove
	{
		get;
		set;
	}

	private bool _wonMicrogame;

	/// <summary>
	/// Setting it also rewrites the result index: a win selects result 0 and a loss result 1.
	/// DilemmaChoose sets it false, so a fresh dilemma starts at result 1.
	/// </summary>
	public bool WonMicrogame
	{
		get
		{
			return _wonMicrogame;
		}
		set
		{
			_wonMicrogame = value;
			if(value)
			{
				PlayerDilemmaResult = 0;
			}
			else
			{
				PlayerDilemmaResult = 1;
			}
		}
	}

	/// <summary>
	/// The choice flag follows isDilemmaDay. A result waiting for tomorrow becomes due today, and a
	/// completed dilemma resets to NotChosenYet; other states carry over.
	/// </summary>
	public void StartOfNewDay(bool isDilemmaDay)
	{
		if (!isDilemmaDay)
		{
			GameDilemmaChoice = GameDilemmaChoiceEnum.NoDilemmaToday;
		}
		else
		{
			GameDilemmaChoice = GameDilemmaChoiceEnum.NotChosen;
		}

		if (GameDilemmaState == GameDilemmaStateEnum.PlayerChosenResultTomorrow)
		{
			GameDilemmaState = GameDilemmaStateEnum.PlayerChosenResultToday;
		}
		else if (GameDilemmaState == GameDilemmaStateEnum.Complete)
		{
			GameDilemmaState = GameDilemmaStateEnum.NotChosenYet;
		}
	}

	public void SetPlayerDilemmaChoice(PlayerDilemmaChoice playerDilemmaChoice, bool delayResult)
	{
		if (delayResult)
		{
			GameDilemmaState = GameDilemmaStateEnum.PlayerChosenResultTomorrow;
		}
		else
		{
			GameDilemmaState = GameDilemmaStateEnum.Complete;
		}

		PlayerDilemmaChoiceMade = playerDilemmaChoice;

		PickDanceMove();

		// ButtonA and NoChoice both resolve choice 0, and ButtonB resolves choice 1, so the
		// dilemma needs two choices; NotChosenYet keeps the previous result index.
		switch (playerDilemmaChoice)
		{
		case PlayerDilemmaChoice.ButtonA:
		case PlayerDilemmaChoice.NoChoice:
			DetermineChoiceResult(0);
			break;
		case PlayerDilemmaChoice.ButtonB:
			DetermineChoiceResult(1);
			break;
		case PlayerDilemmaChoice.NotChosenYet:
			break;
		}
	}

	public void PickDanceMove()
	{
		DanceMove = DanceScript.MoveType.QuickstepHopScotch;
	}

	private void DetermineChoiceResult(int choiceIndex)
	{
		Dilemma.Choice choice = m_dailyDilemma.m_choices[choiceIndex];
		Dilemma.ChoiceRandomiserType randomiserType = DetermineRandomiserType(choiceIndex);

		int numResults = choice.m_results.Count;
		// With one result or none, the index is 0 and no random draw happens.
		if (numResults <= 1)
		{
			PlayerDilemmaResult = 0;
			return;
		}

		switch (randomiserType)
		{
		case Dilemma.ChoiceRandomiserType.Microgame:
			{
				// A microgame starts at result 1 until WonMicrogame reports a win and sets 0.
				PlayerDilemmaResult = 1;
			}
			break;

		case Dilemma.ChoiceRandomiserType.RandomNumber:
		case Dilemma.ChoiceRandomiserType.RandomNumberDelayed:
		default:
			{
				float totalChance = 0f;
				foreach (Dilemma.Choice.Result result in choice.m_results)
				{
					totalChance += result.m_chance;
				}

				// Float Random.Range includes both ends, so the draw lies in [0, total], and the
				// first result whose running sum reaches it wins. Example: chances 0.2, 0.5 and
				// 0.3 with a draw of 0.6 give sums 0.2 then 0.7, so index 1. The preset last index
				// covers a walk that never matches, and all-zero chances give index 0.
				float randomNumber = UnityEngine.Random.Range(0f, totalChance);

                PlayerDilemmaResult = choice.m_results.Count - 1;
                totalChance = 0f;
				for (int i = 0; i < choice.m_results.Count; i++)
				{
					Dilemma.Choice.Result result = choice.m_results[i];
					
					totalChance += result.m_chance;
					if (randomNumber <= totalChance)
					{
						PlayerDilemmaResult = i;
						break;
					}
				}
			}
			break;
		}
	}

	public Dilemma.Choice.Result GetResult()
	{
		Dilemma dilemma = m_dailyDilemma;
		int playerChoiceResult = PlayerDilemmaResult;

		Dilemma.Choice.Result result = null;

		// NotChosenYet yields null; otherwise PlayerDilemmaResult must be a valid index into that
		// choice's results.
		switch (PlayerDilemmaChoiceMade)
		{
		case PlayerDilemmaChoice.ButtonA:
		case PlayerDilemmaChoice.NoChoice:
			result = dilemma.m_choices[0].m_results[playerChoiceResult];
			break;
		case PlayerDilemmaChoice.ButtonB:
			result = dilemma.m_choices[1].m_results[playerChoiceResult];
			break;

		case PlayerDilemmaChoice.NotChosenYet:
			break;
		}

		return result;
	}

	public void ApplyDelayedResult()
	{
		GameDilemmaState = GameDilemmaStateEnum.Complete;
		ApplyResult();
	}

	public void ApplyResult()
	{
		// Must follow a player choice: with NotChosenYet, GetResult returns null and reading
		// m_rewards would throw.
		Dilemma.Choice.Result result = GetResult();

		if (result.m_rewards != null)
		{
			for (int i = 0; i < result.m_rewards.Count; i++)
			{
				Dilemma.Reward reward = result.m_rewards[i];
				switch (reward.m_type)
				{
				case Dilemma.DilemmaRewardType.Nothing:
					break;
				case Dilemma.DilemmaRewardType.Fans:
					{
                        // The int cast truncates fan amounts, so 12.9 becomes 12 for both the
                        // leaderboard add and the profile totals.
                        m_galvodorApiLeaderboards.AddFansBegin((int)reward.m_amount, "dilemma", false);

	                        m_playerProfile.AnalyticsInfo.DilemmaLastTime = System.DateTime.UtcNow.GetUnixTimestamp();
	                        m_playerProfile.AnalyticsInfo.totalFanThisWeek += (int)reward.m_amount;
	                        m_playerProfile.AnalyticsInfo.totalFanFromDilemmas += (int)reward.m_amount;

	                        //Send Analytics
	                        Dictionary<string, object> analyticsFansFromDilemma = new Dictionary<string, object> {
							{"dilemma_id", "Dilemma ID"},
							{"dilemma_choice", result.m_text},
							{"fans_in", reward.m_amount}
						};
	                        AnalyticsManager.Instance.SendAnalytics("finishDilemma", analyticsFansFromDilemma);
						break;
					}
				case Dilemma.DilemmaRewardType.Energy:
					{
						m_playerProfile.AddEnergyBegin(reward.m_amount);
						// Energy goes to the profile as a float, while the analytics value uses
						// Convert.ToInt32, which rounds ties to even: 2.5 gives 2 and 3.5 gives 4.
						var analyticsEnergyFromDilemma = new Dictionary<string, object> {
							{"dilemma_id", "Dilemma ID"},
							{"dilemma_choice", result.m_text},
							{"energy_in", Convert.ToInt32(reward.m_amount)}
						};
						AnalyticsManager.Instance.SendAnalytics("finishDilemma", analyticsEnergyFromDilemma);
						break;
					}
				// Nothing and Confidence rewards have no effect here.
				case Dilemma.DilemmaRewardType.Confidence:
					break;
				}
			}
		}
	}

	public Dilemma.ChoiceRandomiserType DetermineRandomiserType(int choiceIndex)
	{
		// A forced type from the dilemma data wins; only None defers to the choice's own
		// randomiser.
		Dilemma.ChoiceRandomiserType randomiserType = ForceDilemmaRandomiserType;
		if (randomiserType == Dilemma.ChoiceRandomiserType.None)
		{
			Dilemma.Choice choice = m_dailyDilemma.m_choices[choiceIndex];
			randomiserType = choice.m_randomiser;
		}
		return randomiserType;
	}
}
