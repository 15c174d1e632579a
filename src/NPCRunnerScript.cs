using UnityEngine;
using Zenject;

public class NPCRunnerScript : MonoBehaviour
{

    [Inject]
    private PlayerProfile m_playerProfile;

    public Animator m_npc_runner;

    /// <summary>
    /// The previous frame's state, used to detect edges, so the animator bool is only set on
    /// changes.
    /// </summary>
    public bool m_gachaWasAvailable;

    private int m_gachaBoolHash = Animator.StringToHash("gachaBool");
    public int m_gachaInConvoBool = Animator.StringToHash("gachaInConvo");

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        bool gachaAvailable = false;
        bool gachaInConvo = false;

        // test if Gacha is ready:
        gachaAvailable = m_playerProfile.TimeToGacha == 0;

        gachaInConvo = m_npc_runner.GetBool(m_gachaInConvoBool);

        // Turns the cue on when gacha becomes ready, unless a conversation is already running. If
        // a conversation is running at that moment, the chance passes and the cue does not come on
        // until the next change.
        if (gachaAvailable && !m_gachaWasAvailable && !gachaInConvo)
        {
            //enable the npc timer for the gacha system if it is the first time gacha is awarded
            GachaOn();
        }

        if (!gachaAvailable && m_gachaWasAvailable)
        {
            GachaOff();
        }

        m_gachaWasAvailable = gachaAvailable;
    }


    void GachaOn()
    {
        m_npc_runner.SetBool(m_gachaBoolHash, true);
    }

    void GachaOff()
    {
        m_npc_runner.SetBool(m_gachaBoolHash, false);
    }
}
