/*
 * Chooses which event collection to fire from the stars recorded on the game manager's core loop
 * score data. One, two or three stars each map to their own collection, and any other count goes
 * to the wrong-star collection.
 */
using UnityEngine;
using BRIBERO;

public class Match3Gacha : MonoBehaviour
{
	public EventsCollection m_oneStarEvents, m_twoStarEvents, m_threeStarEvents, m_wrongStarEvents;

	public void PresentMatch3GachaBag ()
	{
		// With no score data yet, a new record is created and set to one star, so the one-star
		// events fire.
		if ( BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData == null ) {
			BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = new CoreLoopScoreData();
			BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_totalStarsAwarded = 1;
		}

		switch (BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_totalStarsAwarded) {
		case 1:
			m_oneStarEvents.TriggerEventsCollection ();
			break;
		case 2:
			m_twoStarEvents.TriggerEventsCollection ();
			break;
		case 3:
			m_threeStarEvents.TriggerEventsCollection ();
			break;
		default:
			m_wrongStarEvents.TriggerEventsCollection ();
			break;
		}
	}

	/// <summary>
	/// This creates score data if it is missing and overwrites the star count, which a later
	/// PresentMatch3GachaBag uses; for example, 0 routes to the wrong-star events.
	/// </summary>
	public void DebugStarsAwarded ( int amount ) {
		if ( BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData == null ) {
			BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = new CoreLoopScoreData();
		}

		BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_totalStarsAwarded = amount;
	}
}
