/*
 * Builds the league rewards screen: one tier button for each tier of the current league config
 * and, for the selected tier, up to MaxRewards reward cards. OnEnable clones the tier prefab for
 * each tier and records each clone's LeaderboardsTier in m_tierIdMap by tier id. It registers the
 * panel with each tier so that tier clicks call SelectTier, then selects the player's own tier.
 * SelectTier swaps the highlight, rebuilds the reward cards through PopulateRewards, scrolls to
 * the tier on the first population only, and toggles per-tier scene elements. Clones are tracked
 * in lists so that each rebuild, and OnDisable, destroys the previous set.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

[System.Serializable]
public class ActiveRewardBadge
{
	public int m_tierIndex;
	public int m_rewardIndex;
}

[System.Serializable]
public class LeaderboardRewardElement
{
	public int m_tierIndex;
	public GameObject m_element;
}

public class LeaderboardsRewardsPanel : MonoBehaviour
{
	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard;
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;
	[SerializeField] private GameObject m_tiersContainer = null;
	[SerializeField] private GameObject m_rewardsContainer = null;
	[SerializeField] private GameObject m_tierPrefab = null;
	[SerializeField] private GameObject m_rewardPrefab = null;
	[SerializeField] private GameObject m_firstPlaceRewardPrefab = null;
	[SerializeField] private ActiveRewardBadge[] m_activeRewardBadges = null;
	[SerializeField] private LeaderboardRewardElement[] m_rewardElements = null;
	[SerializeField] private GameObject m_leaderboardCanvas = null;
	[SerializeField] private UnityEvent m_showGachaEvent = null;
	[SerializeField] private ScrollRect m_tierScrollRect = null;
	/// <summary>
	/// Caps the number of position sets turned into cards: with 5 sets and a cap of 3, only the
	/// first 3 are shown.
	/// </summary>
	[SerializeField] private int MaxRewards = 3;

	private struct LeagueTierAndBehaviour
	{
		public LeagueTierDisplayData Data;
		public LeaderboardsTier Behaviour;
	}
	/// <summary>
	/// Keyed by tier id and rebuilt in each PopulateTiers call. A duplicate id maps to the last
	/// tier with that id, so clicking either button selects that last tier.
	/// </summary>
	private Dictionary<int, LeagueTierAndBehaviour> m_tierIdMap = new Dictionary<int, LeagueTierAndBehaviour>();
	private List<GameObject> m_tierPrefabClones = new List<GameObject>();
	private List<GameObject> m_rewardPrefabClones = new List<GameObject>();
	/// <summary>
	/// True only during the PopulateTiers call made from OnEnable, so the scroll position is set
	/// when the panel opens and not on later clicks.
	/// </summary>
	private bool m_initialPopulation;
	private LeaderboardsTier m_selectedTierBehaviour;

	public LeaderboardsTier GetSelectedTier()
	{
		return m_selectedTierBehaviour;
	}

	private void OnEnable()
	{
		m_initialPopulation = true;
		PopulateTiers ();
		m_initialPopulation = false;
	}

	private void OnDisable()
	{
		// Destroy and (Deactivate) the previous clones
		int counter = m_tierPrefabClones.Count;
		for (int i = 0; i < counter; i++) {
			GameObject clone = m_tierPrefabClones [i];
			clone.SetActive (false);
			Destroy (clone);
		}
		m_tierPrefabClones.Clear ();

		// Destroy and (Deactivate) the previous clones
		counter = m_rewardPrefabClones.Count;
		for (int i = 0; i < counter; i++) {
			GameObject rewardClone = m_rewardPrefabClones [i];
			rewardClone.SetActive (false);
			Destroy (rewardClone);
		}
		m_rewardPrefabClones.Clear ();
	}

	private void PopulateTiers()
	{
		// Destroy and (Deactivate) the previous clones
		int counter = m_tierPrefabClones.Count;
		for (int i = 0; i < counter; i++) {
			GameObject clone = m_tierPrefabClones [i];
			clone.SetActive (false);
			Destroy (clone);
		}
		m_tierPrefabClones.Clear ();
		// The map is cleared together with the clones so that no id can still select a destroyed
		// tier behaviour.
		m_tierIdMap.Clear ();

		if ((m_tiersContainer != null) && (m_tierPrefab != null) && (LeaderboardsLeagueManager.Instance != null)) {
			LeagueConfig leaderboardToShow = LeaderboardConfigToUse();
			LeagueDisplayData leagueData = LeaderboardsLeagueManager.Instance.GetLeagueDisplayData (leaderboardToShow);

			// With no display data the tier list stays empty and no tier is selected.
			if (leagueData == null) {
				return;
			}

			counter = leagueData.Tiers.Count;
			for (int i = 0; i < counter; i++) {
				// Slap in the tier, and attach the clone to the container.
				GameObject clone = Instantiate (m_tierPrefab) as GameObject;
				clone.SetActive (true);
				// Passing false keeps the prefab's local layout values under the container instead
				// of preserving its world position.
				clone.transform.SetParent (m_tiersContainer.transform, false);
				clone.transform.SetAsLastSibling();

				// Keep it in a list of things to destroy when things get re-populated.
				m_tierPrefabClones.Add (clone);

				// Configure its properties depending on the player's position and
				// the available tier positions.
				LeaderboardsTier behaviour = clone.GetComponentInChildren<LeaderboardsTier>();
				if (behaviour != null) {
					LeagueTierDisplayData tierData = leagueData.Tiers[i];
					behaviour.SetName(tierData.Name);
					behaviour.Id = tierData.Id;
					m_tierIdMap[tierData.Id] = new LeagueTierAndBehaviour() { Data = tierData, Behaviour = behaviour };
					behaviour.Register (this);
				}
			}

			// If the player's tier id has no entry in the map, nothing is highlighted and no
			// rewards are built, but the per-tier elements are still toggled.
			SelectTier (leaderboardToShow.playerInfo.tierId);
		}
	}

	public void SelectTier(int tierId)
	{
		// Check the id map dictionary for the tier and indicate that is the one selected.
		LeagueTierAndBehaviour tierData;
		if (m_tierIdMap.TryGetValue (tierId, out tierData)) {
			if (tierData.Behaviour != null) {
				tierData.Behaviour.TriggerSelect();

				// Deselect the current one
				if (m_selectedTierBehaviour != null) {
					m_selectedTierBehaviour.TriggerDeselect();
				}
				m_selectedTierBehaviour = tierData.Behaviour;

				PopulateRewards(tierData.Data);
			}
		}

		if ((m_tierScrollRect != null) && m_initialPopulation) {
			LeagueConfig leaderboardToShow = LeaderboardConfigToUse();
			LeagueDisplayData leagueData = LeaderboardsLeagueManager.Instance.GetLeagueDisplayData (leaderboardToShow);
			// The map has no order, so the tier's position is looked up in the ordered list from
			// the league data.
			if ((leagueData != null) && (leagueData.Tiers != null)) {
				int counter = leagueData.Tiers.Count;
				for (int i = 0; i < counter; i++) {
					LeagueTierDisplayData lt = leagueData.Tiers [i];
					if (lt.Id == tierId) {
						// Example: with 5 tiers and the target at index 2 the position is 2 / 4 =
						// 0.5. A single tier gives 0, which avoids dividing by zero.
						m_tierScrollRect.horizontalNormalizedPosition = (counter > 1) ? (float)i / (float)(counter - 1) : 0.0f;
						break;
					}
				}
			}
		}

		// Set up the star images depending on the tier the player is on.
		if (m_rewardElements != null) {
			// All non-matching elements are turned off first and matching ones turned on
			// afterwards, so an object listed under several tier ids stays active if any of those
			// ids matches.
			foreach (LeaderboardRewardElement e in m_rewardElements) {
				if (e != null && e.m_element != null && tierId != e.m_tierIndex) {
					e.m_element.SetActive (false);
				}
			}

			foreach (LeaderboardRewardElement e in m_rewardElements) {
				if (e != null && e.m_element != null && tierId == e.m_tierIndex) {
					e.m_element.SetActive (true);
				}
			}
		}
	}
		
	private void PopulateRewards(LeagueTierDisplayData displayData)
	{
		// Destroy and (Deactivate) the previous clones
		int counter = m_rewardPrefabClones.Count;
		for (int i = 0; i < counter; i++) {
			GameObject clone = m_rewardPrefabClones [i];
			clone.SetActive (false);
			Destroy (clone);
		}
		m_rewardPrefabClones.Clear ();
		// The template stays inactive so it never shows next to its clones.
		m_rewardPrefab.SetActive (false);

		if ((m_rewardsContainer != null) && (m_rewardPrefab != null) && (displayData != null) && (displayData.PositionSets != null)) {
			int or_counter = Mathf.Min (displayData.PositionSets.Count, MaxRewards);
			for (int i = 0; i < or_counter; i++) {
				GameObject clone = null;
				// The first card reuses one object already placed in the scene instead of a clone.
				// It is not added to m_rewardPrefabClones, so it survives rebuilds and is only
				// refilled.
				if ((i == 0) && (m_firstPlaceRewardPrefab != null)) {
					clone = m_firstPlaceRewardPrefab;
					clone.SetActive (true);
				} else {
					// Slap in the reward, and attach the clone to the container.
					clone = Instantiate (m_rewardPrefab) as GameObject;
					clone.SetActive (true);
					clone.transform.SetParent (m_rewardsContainer.transform, false);
					clone.transform.SetAsLastSibling();

					// Keep it in a list of things to destroy when things get re-populated.
					m_rewardPrefabClones.Add (clone);
				}

				// Configure its properties depending on the player's position and
				// the available tier positions.
				LeaderboardsReward behaviour = clone.GetComponentInChildren<LeaderboardsReward>();
				if (behaviour != null) {
					// The head card shows reward 0 of its position set.
					behaviour.SetProperties (displayData.PositionSets [i]);

					// Now dig into the child set up its sister bonuses
					if ( behaviour.NextReward() != null) {
						// Sibling n in the chain shows reward n, and siblings past the reward
						// count are hidden. Example: with 3 rewards and four siblings after the
						// head, the first two siblings show rewards 1 and 2 and the last two are
						// hidden.
						int counter2 = 1;
						LeaderboardsReward sistersReward = behaviour.NextReward();
						LeagueTierPositionSetDisplayData positionData = displayData.PositionSets [i];
						int displayRewardCounter = displayData.PositionSets [i].Data.rewards.Count;
						while( sistersReward != null) {
							// Check we actually display a sister reward.
							if (counter2 < displayRewardCounter) {
								sistersReward.SetProperties (displayData.PositionSets [i], counter2);
								sistersReward.gameObject.SetActive (true);
							} else {
								sistersReward.gameObject.SetActive (false);
							}
							sistersReward = sistersReward.NextReward ();
							counter2++;
						}
					}

					bool activeBadge = false;
					if (m_activeRewardBadges != null) {
						foreach(ActiveRewardBadge ar in m_activeRewardBadges) {
							// The match uses the tier's TierIndex, not its id, together with the
							// card's slot i.
							if (displayData.TierIndex == ar.m_tierIndex && i == ar.m_rewardIndex) {
								activeBadge = true;
								break;
							}
						}
					}

					int badgeLevel = LeaderboardsBadge.GetBadgeLevel();
					// The level passed is one above the value from
					// LeaderboardsBadge.GetBadgeLevel.
					behaviour.SetRewardBadgeActive( activeBadge, badgeLevel + 1);
				}
			}
		}
	}

	public void TriggerRewardDisplay()
	{
	}

	private LeagueConfig LeaderboardConfigToUse()
	{
		return GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
	}

	/// <summary>
	/// Appends a tier name to a localization string builder: the player's tier name when
	/// leagueVersion is above 0, otherwise "1".
	/// </summary>
	public void I2PlayerWeekName (string variable, StringBuilder builder)
	{
		LeagueConfig leagueConfig = LeaderboardConfigToUse();
		if (leagueConfig.leagueVersion > 0) {
			builder.Append (leagueConfig.GetPlayerTier().name);
		} else {
			builder.Append ("1");
		}
	}
}
