/*
 * Handles the leaderboard OK button. If completed weekly results are waiting, it raises the gacha
 * event and marks the screen to close when it is next enabled; otherwise it closes the leaderboard
 * straight away.
 */
using Zenject;
using UnityEngine;
using UnityEngine.Events;

public class LeaderboardsOKButton : MonoBehaviour
{
    //Zenject
    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    // unity
    [SerializeField]
    private SwitchManagedScene m_switchManagedScene;

    [SerializeField]
    private GameObject m_leaderboardCanvas;

    // Listenrs
    [SerializeField]
    private UnityEvent m_showGachaEvent;

    private bool m_forceClose;
    public void TriggerLeaderboardRewardsOrExit()
    {
        // Results must exist and be in the Completed state; the Rewards state takes the plain
        // exit.
        if (m_galvodorApiLeaderboard.m_leaderboardResults != null
            && GalvodorApiLeaderboard.LeaderboardsResultState == LeaderboardsResultManager.LeaderboardDisplayState.Completed)
        {
            m_showGachaEvent.Invoke();
            m_forceClose = true; // instantly dismantle the leaderboard system upon return.
        }
        else
        {
            TriggerLeaderboardExit();
        }
    }

    public void HandleOpenGachaBagEvent()
    {
        GalvodorApiLeaderboard.LeaderboardsResultState = LeaderboardsResultManager.LeaderboardDisplayState.Rewards;
        BRIBERO.Singleton<GameManager>.Instance.m_galvodorApiGacha.SetLeaderboardCanvasToHide(m_leaderboardCanvas);
        // The gacha rewards are passed before m_leaderboardResults is cleared, so the prize flow
        // still gets them and a later OK press takes the exit path.
        StartCoroutine(
            BRIBERO.Singleton<GameManager>.Instance.m_galvodorApiGacha.TriggerLeaderboardPrize(
                m_galvodorApiLeaderboard.m_leaderboardResults.gachaRewards,
                GachaType.Free));

        m_galvodorApiLeaderboard.m_leaderboardResults = null;
    }

    public void TriggerLeaderboardExit()
    {
        if (m_switchManagedScene != null)
            m_switchManagedScene.SetLeaderboard(false);
    }

    /// <summary>
    /// Consumes the force-close flag once, so returning from the gacha closes the leaderboard and
    /// later enables do not.
    /// </summary>
    public void OnEnable()
    {
        if(m_forceClose)
        {
            m_forceClose = false;
            TriggerLeaderboardExit();
        }
    }
}
