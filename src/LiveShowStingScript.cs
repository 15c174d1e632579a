/*
 * Gives the leaderboard couple a random pose on Start; RerollPose can be called again later for a
 * new pose.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LiveShowStingScript : MonoBehaviour
{
    [Inject]
    private Match3Objectives m_match3Objectives;

    public Text m_playerNameText;
    public IdleAnimRandomiser m_leaderboardCouple;

    public void Start()
    {
        RerollPose();
    }

    public void RerollPose()
    {
        // Unity's integer Random.Range excludes its maximum, so poses run from 1 to 10.
        int pose = Random.Range(1, 10 + 1);
        m_leaderboardCouple.SetAnim(pose);
    }

    public void OnWhiteStart()
    {
    }

    public void OnWhiteEnd()
    {
    }
}
