/*
 * Plays the end-of-week leaderboard sequence. When enabled while the results state is Completed,
 * it disables the character manager's input, moves to the end and fires m_endOfWeekStart.
 * StartCameraSequence then steps left with a swipe sound until character 0, spins the winners,
 * waits m_winnerPauseTime and fires m_endOfWeekEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class LeaderboardEndOfWeek : MonoBehaviour
{
	[Inject]
	GalvodorApiLeaderboard m_galvodorApiLeaderboard;

	[SerializeField]
	LeaderboardCharacterManager m_leaderboardCharacterManager;

	[SerializeField]
	UnityEngine.Events.UnityEvent m_endOfWeekStart;

	[SerializeField]
	UnityEngine.Events.UnityEvent m_endOfWeekEnd;

	[SerializeField]
	float m_pauseTime = 1;

	[SerializeField]
	float m_winnerPauseTime = 2.5f; // seconds to display winning characters for

	void Awake()
	{
	}

	private void OnEnable()
	{
		if (GalvodorApiLeaderboard.LeaderboardsResultState==LeaderboardsResultManager.LeaderboardDisplayState.Completed)
		{
			m_leaderboardCharacterManager.SetInput(false);
			m_leaderboardCharacterManager.MoveToEnd();
			m_endOfWeekStart.Invoke();
		}
	}

	public void StartCameraSequence()
	{
		StartCoroutine(MoveCamera());
	}

	private IEnumerator MoveCamera()
	{
		// Each step waits before moving, so the first move comes after m_pauseTime; if the
		// character is already at 0, the winners spin at once.
		while (m_leaderboardCharacterManager.GetCurrentCharacter() != 0)
		{
			yield return new WaitForSeconds(m_pauseTime);
			m_leaderboardCharacterManager.MoveLeft();
			AkSoundEngine.PostEvent( "ui_ECL_leaderboard_swipe", WwiseAudioEvent.DefaultSoundObject );
		}

		m_leaderboardCharacterManager.SpinWinningCharacters();
		AkSoundEngine.PostEvent("ui_ECL_leaderboard_1stplace", WwiseAudioEvent.DefaultSoundObject);

		yield return new WaitForSeconds(m_winnerPauseTime);
		m_endOfWeekEnd.Invoke();
	}

	/// <summary>
	/// Appends entry 0's name to the supplied builder.
	/// </summary>
	public void I2DancerNames(string variable, StringBuilder builder) {
		builder.Append(m_leaderboardCharacterManager.GetPlayerName(0));
	}

	public void I2PartnerName(string variable, StringBuilder builder) {
		builder.Append(m_leaderboardCharacterManager.GetProName(0));
	}
}
