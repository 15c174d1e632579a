using UnityEngine;

/// <summary>
/// Both flags only take effect in Start, so changing them later has no effect.
/// </summary>
public class GameProper : MonoBehaviour
{
	public bool m_socialConnect = true;
	public bool m_rollTraining = true;
	
	// Used to kick off things like the first objection roll if it hasn't already been created
	static bool m_firstEver = true;
	
	[Zenject.Inject]
	private SocialManager m_socialManager;
	
	[Zenject.Inject]
	private PlayerProfile m_playerProfile;
	
	[Zenject.Inject]
	private PlayerInventory m_playerInventory;
	
	[Zenject.Inject]
	private Match3Objectives m_match3Objectives;
	
	[Zenject.Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;
	
	// Use this for initialization
	void  Start ()
	{
		// Initialise social manager
		if (m_socialConnect && FtueStoreState.IsInFTUE())
		{
			m_socialManager.Initialise ();
		}
		
		// If first time this game has been loaded up
		if ( m_firstEver ) {

			// Objectives are rolled before the pro dancer abilities are updated below.
			if ( m_rollTraining ) {
				m_playerProfile.BeginGenerateAndSetObjectives ( m_playerInventory, m_match3Objectives, GameManager.CoreLoopTypeEnum.SingleMoveTraining, true );
			}

			// we load the abilities at game load so if in FTUE the abilities will always be the saved abilities (last timestamp
			// is always rand 1-xx seconds in the past, compared to the day counter which changes on a round by round basis
			ProDancers.Instance.UpdateCurrentProDancerAbilities ( m_playerProfile, m_galvodorApiGeneral, m_playerInventory, m_playerProfile.PartnerProDancer, true );

			// Cleared only after both steps, so a throw above leaves it set and they run again on
			// the next Start.
			m_firstEver = false;
		}
	}
}
