using FullSerializer;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Zenject;

public class LeaderboardButtonUpdater : MonoBehaviour 
{
    [Inject]
    GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    [SerializeField]
    GameObject overallButtonUI;

    [SerializeField]
    Text positionText;

    [SerializeField]
    Button button;

    private void Update()
    {
        // This updater owns only the overall board button. Friends boards are handled elsewhere.
        overallButtonUI.SetActive(m_galvodorApiLeaderboard.LeaderboardAvailable);

        // We only care if the leaderboard is available for the button -
        // the FriendsBoardButtonUpdater owns the 'friends only' boards
        if (m_galvodorApiLeaderboard.LeaderboardAvailable)
        {
            button.interactable = !m_galvodorApiLeaderboard.Busy;

            // The position is read only when the leaderboard is not busy, so it is never shown
            // half-updated.
            if (!m_galvodorApiLeaderboard.Busy)
            {
                positionText.text = LeaderboardCharacterManager.AddSuffix(m_galvodorApiLeaderboard.Leaderboard.PlayerPosition);
            }
        }
    }
}
