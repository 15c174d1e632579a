/*
 * Component that wires a gacha event and a leaderboard canvas reference from the inspector,
 * alongside injected leaderboard and general API services.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class OpenGachaFromLeaderboard : MonoBehaviour
{
	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard;
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;
	[SerializeField] private UnityEvent m_showGachaEvent = null;
	[SerializeField] private GameObject m_leaderboardCanvas = null;

	private void OpenGacha()
	{
	}
}
