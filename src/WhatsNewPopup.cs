/*
 * Shows a what's-new popup once per game version and can grant a reward for it. Start compares the
 * running version with the one saved in PlayerPrefs, and outside the tutorial a mismatch opens the
 * popup. If the server lists a reward for this version and the profile has not recorded it, the
 * claim request is sent immediately from Start. The button then plays the gem animation, and
 * otherwise it just closes the popup. While claiming, the displayed hard currency is pinned
 * through an override that is reset to -1 afterwards, on failure paths and on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;
using System.Collections;
using UnityEngine.UI;

public class WhatsNewPopup : MonoBehaviour 
{
	[Inject]
	private PlayerProfile m_playerProfile;

	[Inject]
	private GameStateVariables m_gameStateVariables;

	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[SerializeField]
	private GameObject m_whatsNewPopup;
	[SerializeField]
	private Button m_whatsNewButton;

	[SerializeField]
	private GemFlyerBurst  m_gemBurst;

	[SerializeField]
	private GameObject m_gem;

    [SerializeField]
    private Camera m_gamParticleCamera;

    private bool m_claimingInProgress;

    void Start () 
	{
		string version = BRIBERO.Singleton<GameManager>.Instance.Version;
		string prevVersion = PlayerPrefs.GetString( "WhatsNewVersion", "" );
		bool startingClaim = false;
		
		if( FtueStoreState.IsInFTUE() == false && prevVersion != version )
		{
			m_whatsNewPopup.SetActive( true );
			List<VersionUpdate> updatesList = m_galvodorApiGeneral.ServerInfo.versionUpdateRewards;
			if( updatesList != null )
			{
				for( int index = 0; index < updatesList.Count; index++ )
				{
					string updateVersion = updatesList[index].Version;
					// The received-versions record is a semicolon-separated string, so Contains
					// does a substring check on it.
					if (updateVersion == version
					    && version == updateVersion
					    && !m_playerProfile.KV.VersionsWhereReceivedDiamonds.Contains(BRIBERO.Singleton<GameManager>.Instance.Version))
					{
						// this means there is a reward

						// take gem storage 
						m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency;
						m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = true;

						m_playerProfile.ClaimReward("VersionUpdate" + version, true, ClaimSuccessful, ClaimFailed);
						// From here the button plays the reward animation; the server claim is
						// already in flight from the call above.
						m_whatsNewButton.onClick.AddListener( ClaimReward );
						startingClaim = true;
						break;
					}
				}
			}
		}

		if( startingClaim == false )
		{
			m_whatsNewButton.onClick.AddListener( () =>
			{
				m_whatsNewPopup.SetActive( false );
			});
		}

		// always update regardless
		PlayerPrefs.SetString( "WhatsNewVersion", version );
	}

	void OnDisable()
	{
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
		m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = false;
	}

	/// <summary>
	/// Releases the display override after the given delay so the shown gems catch up to the real
	/// balance.
	/// </summary>
	private IEnumerator DelayGemUpdateCoroutine( float time )
	{
		yield return new WaitForSeconds( time );
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
		yield return new WaitForSeconds( 1.5f );
	}


	private void ClaimReward()
	{
		// The sounds play before the guard, so repeated clicks still play them while a claim is in
		// progress.
		AkSoundEngine.PostEvent("ui_ECL_collect_gem", m_gem.gameObject);
		AkSoundEngine.PostEvent("ui_ECL_fame_pipUp", m_gem.gameObject);

		if( m_claimingInProgress )
		{
			return;
		}

		if( m_playerProfile == null )
		{
			return;
		}

		m_claimingInProgress = true;
		
		m_whatsNewButton.gameObject.SetActive( false );
		BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent( this, EventManager.EventType.OpenSimpleCurrencyCanvas );
		
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine( DelayGemUpdateCoroutine( 1f ));
		// Pins the display again at the current balance; the coroutine started just above clears
		// it one second later.
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency;

		GameObject gemsBarIcon = ShopScreenManager.Instance.GetGemsBarIcon();
		Vector3 screenPos = gemsBarIcon.transform.position;
		Vector3 uiWorldPos = m_gamParticleCamera.ScreenToWorldPoint( screenPos );
		// Sends 25 gems from the popup toward the gems bar icon, whose screen position is
		// converted through the particle camera.
		m_gemBurst.Spawn( m_whatsNewPopup.transform.position, uiWorldPos, 25 );

		StartCoroutine( ClosePopupAfterDelay() );
	}


	private void ClaimSuccessful()
	{
		PlayerProfile.KVData kv = m_playerProfile.KV;
		// Appends the version followed by a semicolon, keeping the format the Contains check in
		// Start relies on.
		kv.VersionsWhereReceivedDiamonds = kv.VersionsWhereReceivedDiamonds + BRIBERO.Singleton<GameManager>.Instance.Version + ";";
		
		var KVsToUpdate = new Dictionary<string, object>
		{
			{"VersionsWhereReceivedDiamonds", m_playerProfile.KV.VersionsWhereReceivedDiamonds},
		};
		
		StartCoroutine( m_playerProfile.UpdateKVs(null, null, KVsToUpdate));
	}


	/// <summary>
	/// Waits until no gem particles are left, then about four more seconds of frame time, before
	/// closing the popup and releasing the overrides.
	/// </summary>
	private IEnumerator ClosePopupAfterDelay()
	{
		while( m_gemBurst.AnyActiveParticles() )
		{
			yield return new WaitForEndOfFrame();
		}

		float delay = 4;
		while( delay > 0 )
		{
			delay -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		m_claimingInProgress = false;

		m_whatsNewPopup.SetActive( false );
		m_whatsNewButton.gameObject.SetActive( true );
		BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent( this, EventManager.EventType.CloseSimpleCurrencyCanvas );
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
		m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead = false;
	}
	
	
	/// <summary>
	/// Restores the button and gem so the player can see the popup again after a failed claim.
	/// </summary>
	private void ClaimFailed()
	{
		m_claimingInProgress = false;
		
		m_whatsNewButton.gameObject.SetActive( true );
		m_gem.SetActive(true);
	}
}
