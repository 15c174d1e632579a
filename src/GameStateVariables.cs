using UnityEngine;

/// <summary>
/// Holds result-screen state that is shared between screens across a playthrough.
/// </summary>
public class GameStateVariables : MonoBehaviour
{
	public bool m_newFans{get;set;}	// used in RewardScreenHandler, MovementScreenController, EventScreenController, FTUE-SEQ-09-VictoryCelebration
	public bool m_newReward { get; set; }
	public long m_previousFans {get; set;}	// used to track fans change from the last result screen or playthrough

	// Latest
	public int m_hardCurrencyIncreaseBy { get; set; } // used for popups after the result screen has appeared
	/// <summary>
	/// Any value other than -1 counts as an override.
	/// </summary>
	public int m_hardCurrencyDisplayTargetOverride { get; set; } // used to display a leaderboard/in-result-screen popup specific amount of tokens
	public bool m_hardCurrencyOverrideCanGetAhead { get; set; } // gets for events and when you are ahead should get ignored and directly set the new token value

	public int m_energyIncreaseBy { get; set; } // used for popups after the result screen has appeared
	public bool m_bakeEscapeClicked { get; set; } // for the rewards screen to know whether the player escaped the rewards screen by clicking the Bake button

	public void Awake ()
	{
		// A value of -1 means no override target, so the display goes to the real token value.
		m_hardCurrencyDisplayTargetOverride = -1;
	}
}
