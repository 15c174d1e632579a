/*
 * Opens the privacy policy page with a per-player token appended. On start after a suspend
 * restore, it also checks the player's data-deletion status. Both steps run as coroutines started
 * on the OffNodeCoroutine singleton rather than on this component.
 */
using UnityEngine;
using System.Collections;
using Zenject;

public class PrivacyPolicyOptionScript : MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;
	[SerializeField]
	private string m_baseUrl;
	[SerializeField]
	private GDPRFlow m_gdprFlow;
	[SerializeField]
	private GameObject m_gdprDimmer;
	
	void Start()
	{
        // The dimmer is shown while the deletion status is fetched. It is hidden again only when
        // no deletion was requested.
        if(SuspendOptionsScript.IsRestoreRequired() == true)
		{
			m_gdprDimmer.SetActive(true);
			CheckForPrivacyChanges();
		}
	}

	public void OpenPrivacyPolicyPage()
    {
      BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(OpenPrivacyPolicyPageCoroutine());  
    }

    private IEnumerator OpenPrivacyPolicyPageCoroutine()
    {
        // Waits for the token request before reading GDPRToken. The URL is m_baseUrl with the
        // token appended directly, so the base must end where the token belongs.
        yield return m_playerProfile.GDPRGetToken();
        string token = m_playerProfile.GDPRToken;

        string url = m_baseUrl + token;
        SuspendSceneScript.Suspend(url);
    }


	void CheckForPrivacyChanges()
	{
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(CheckForPrivacyChangesCoroutine());
	}
	
	IEnumerator CheckForPrivacyChangesCoroutine()
	{
		yield return m_playerProfile.GDPRGetDeleteStatus();
		
		GDPRDeletionStateType state = m_playerProfile.GDPRDeletionState;
		// A pending, running or completed deletion leaves the dimmer on and hands over to the
		// flow's boot test; NotRequested or any other state hides the dimmer and stops.
		switch(state)
		{
			case GDPRDeletionStateType.Pending:
			case GDPRDeletionStateType.InProgress:
			case GDPRDeletionStateType.Complete:
				break;

			case GDPRDeletionStateType.NotRequested:
			default:
				m_gdprDimmer.SetActive(false);
				yield break;
		}
		
		m_gdprFlow.GDPRBootTest();
	}
}
