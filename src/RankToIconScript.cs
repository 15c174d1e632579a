/*
 * Keeps an Image showing the sprite for the player's current fan rank. It polls FansManager every
 * frame and swaps the sprite only when the rank index changes. OnEnable resets the cached rank to
 * -1, so the sprite is reapplied after the object is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankToIconScript : MonoBehaviour 
{

	[Zenject.Inject]
	private PlayerProfile m_playerProfile;
	
	[UnityEngine.SerializeField]
	private Image m_rankImage;

	int m_currentRank = -1;

	private void SetRankTexture(int rank)
	{
		if(m_rankImage!=null && FansManager.Instance!=null)
			m_rankImage.sprite = FansManager.Instance.GetRankInfo(rank).m_sprite;
	}

	public void UpdateRank()
	{
		if (FansManager.Instance != null)
		{
			int rank = FansManager.Instance.GetCurrentRank().m_index;
			if(m_currentRank!=rank)
			{
				SetRankTexture(rank);
				m_currentRank = rank;
			}
		}
		else
			SetRankTexture(0);
	}

	void Awake()
	{
		UpdateRank();
	}

	void OnEnable()
	{
		m_currentRank = -1;
	}

	// Update is called once per frame
	void Update ()
	{
		UpdateRank();
	}

	/// <summary>
	/// Leaves m_currentRank untouched, so Update replaces this sprite only once the current rank
	/// changes.
	/// </summary>
	public void SetRank(long score)
	{
		FansManager.Rank rank = FansManager.Instance.GetRankForFans(score);
		SetRankTexture(rank.m_index);
	}
}
