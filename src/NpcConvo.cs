/*
 * Drives the conversation, dilemma and wardrobe parameters on an NPC's Animator and, when one is
 * assigned, on a couple partner's Animator. ConvoIn or ConvoInstantIn starts a conversation, and
 * ConvoOut ends it. On the solo path, entry sets the gachaInConvo bool to true, and ConvoOut
 * clears it on both paths. With a partner, the player's partner pro dancer decides which Animator
 * plays the entry and which one listens.
 */
using UnityEngine;
using SeldeVik;
public class NpcConvo : MonoBehaviour {

	public Animator m_Convo_NPC;	//: Animator for each dancing partner
	public Animator m_Convo_CouplePartner;	//: Animator for each dancing partner

    public bool m_hasConvoIntroAnim;
    public bool m_isUIConvo;

	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

    /// <summary>
    /// The hashes are computed once per instance, so each SetTrigger and SetBool call reuses them
    /// instead of hashing names again.
    /// </summary>
    int m_convoUI = Animator.StringToHash("convoUI");

    int m_convo_In = Animator.StringToHash("convoIn");
    int m_convo_InstantIn = Animator.StringToHash("convoInstantIn");

    int m_convo_wave = Animator.StringToHash("wave");
	int m_convo_Listen = Animator.StringToHash("convoListen");
	int m_convo_Out = Animator.StringToHash("convoOut");

    int m_ConvoIntro = Animator.StringToHash("convoIntro");
    int m_inWardrobeHash = Animator.StringToHash("inWardrobe");

    int m_gachaInConvoBool = Animator.StringToHash("gachaInConvo");

    int m_dilemmaStart = Animator.StringToHash("dilemmaStart");
	int m_dilemmaStop = Animator.StringToHash("dilemmaStop");	

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ConvoIn()
    {
        ConvoInCommon(m_convo_In);
    }

    public void ConvoInstantIn()
    {
        ConvoInCommon(m_convo_InstantIn);
    }

    /// <summary>
    /// A null couple partner means a solo NPC, which tries the intro, the UI and then the given
    /// entry trigger, in that order.
    /// </summary>
    void ConvoInCommon(int inAnimHash)
    {
        if (m_Convo_CouplePartner == null)
        {
            if (m_hasConvoIntroAnim)
            {
                m_Convo_NPC.SetTrigger(m_ConvoIntro);

                if (FtueStoreState.IsInFTUE())
                {
                    // During FTUE the intro plays only once, so later entries fall through to the
                    // UI or normal trigger.
                    m_hasConvoIntroAnim = false;
                }
            }
            else if (m_isUIConvo)
            {
                m_Convo_NPC.SetTrigger(m_convoUI);
            }
            else
            {
                m_Convo_NPC.SetTrigger(inAnimHash);
            }
            
            m_Convo_NPC.SetBool(m_gachaInConvoBool, true);
		} 
		else 
		{
			//: Are we appending a new pro to the couple 
			bool bInIsMale = ProDancers.Instance.IsMale( m_playerProfile.PartnerProDancer );

			// For example, with a male partner pro the NPC plays the entry and the partner
			// listens; otherwise the roles swap.
			if(bInIsMale)
			{ 
				m_Convo_NPC.SetTrigger(inAnimHash);
				m_Convo_CouplePartner.SetTrigger(m_convo_Listen);
			}
			else		
			{ 
				m_Convo_NPC.SetTrigger(m_convo_Listen);
				m_Convo_CouplePartner.SetTrigger(inAnimHash);
			}
		}
	}

	public void ConvoOut()
	{
		if(m_Convo_CouplePartner == null)
		{ 
			m_Convo_NPC.SetTrigger(m_convo_Out);
            m_Convo_NPC.SetBool(m_gachaInConvoBool, false);            
        }
		else
		{ 
			m_Convo_NPC.SetTrigger(m_convo_Out);
			m_Convo_CouplePartner.SetTrigger(m_convo_Out);
            m_Convo_NPC.SetBool(m_gachaInConvoBool, false);            
        }
	}

	public void Notify()
	{
		m_Convo_NPC.SetTrigger(m_convo_wave);
	}

	/// <summary>
	/// This requires the couple partner to be assigned.
	/// </summary>
	public void DilemmaIn()
	{
		m_Convo_NPC.SetTrigger(m_dilemmaStart);
		m_Convo_CouplePartner.SetTrigger (m_dilemmaStart);
	}

	public void DilemmaOut()
	{
		m_Convo_NPC.SetTrigger(m_dilemmaStop);
		m_Convo_CouplePartner.SetTrigger (m_dilemmaStop);
	}


    public void InWardrobe()
    {
        m_Convo_NPC.SetBool(m_inWardrobeHash, true);
    }

    public void NotInWardrobe()
    {
        m_Convo_NPC.SetBool(m_inWardrobeHash, false);
    }
}
