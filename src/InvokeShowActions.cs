/*
 * When the profile reports a show as available, runs the profile's show-done coroutine on a shared
 * coroutine host. Its success callback fires this object's events collection and updates the game
 * manager's show counters and flags.
 */
using UnityEngine;
using Zenject;

public class InvokeShowActions : MonoBehaviour 
{
    [Inject]
    PlayerProfile m_playerProfile;

	public void Try()
	{
		if (m_playerProfile.ShowAvailable)
		{
            BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(
                m_playerProfile.SetShowDone(Success, null));
		}
	}

    void Success ()
    {
        GetComponent<EventsCollection>().TriggerEventsCollection();
        BRIBERO.Singleton<GameManager>.Instance.LiveShowsBegunToday ++;
        BRIBERO.Singleton<GameManager>.Instance.LiveShowDoneThisWeek = true;
        BRIBERO.Singleton<GameManager>.Instance.LiveShowIsPaid = false;
    }
}
