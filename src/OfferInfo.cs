/*
 * Builds the reward summary popup for an offer product. ShowOfferInfo clears the counters and
 * walks the product's gacha items that the server data knows. Each item adds its prize count to a
 * subheading total and then goes either into per-type accessory totals or into guaranteed rare and
 * legendary dress counts. ViewAppropriateRewards then shows only the blocks with nonzero counts
 * and lays the accessory totals into a 3 by 3 slot grid. The grid and the accessory dictionary
 * persist between calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class OfferInfo : MonoBehaviour
{
	[System.Serializable]
	public class RewardContent
	{
		public GameObject m_rewardObject;
		public I2Tags m_rewardTags;
	}

	[Inject] private GalvodorApiGeneral m_galvodorApiGeneral;

	[SerializeField] private I2Tags m_subheadTags;

	[SerializeField] private RewardContent m_rareDressReward;

	[SerializeField] private RewardContent m_legendaryDressReward;

	[SerializeField] private GameObject m_accessoriesReward;

	[SerializeField] private GameObject m_accessorySlotPrefab;

	[SerializeField] private GameObject[] m_accessoryRows;

	[SerializeField] private Text m_title;

	[SerializeField] private string m_subheadingTag;
	[SerializeField] private string m_rewardCountTag;

	/// <summary>
	/// Built on the first ShowOfferInfo and indexed [row, column]; each row is parented under the
	/// matching entry of m_accessoryRows.
	/// </summary>
	private AccessorySlot[,] m_accessorySlots;

	private int m_rareCount;
	private int m_legendaryCount;
	/// <summary>
	/// Counts accessory-type gacha items, not units, and is only checked against zero.
	/// </summary>
	private int m_accessoriesCount;

	/// <summary>
	/// Units per accessory type. Keys survive ResetStoredData with value 0, which is why
	/// ShowAccessoriesInfo skips zero entries.
	/// </summary>
	private Dictionary<GachaType, int> m_accessoryData = new Dictionary<GachaType, int>();

	public void ShowOfferInfo(ShopManager.IapProduct product, string offerName)
	{
		if (m_accessorySlots == null) {
			PopulateSlots();
		}
		m_title.text = offerName;
		// Counts accumulate in GetProductData, so without this reset a second offer would add onto
		// the previous one.
		ResetStoredData();
		GetProductData(product);
		gameObject.SetActive(true);
		ViewAppropriateRewards();
		// Relocalize runs after the SetVariable calls so the tags render the new counts.
		m_rareDressReward.m_rewardTags.Relocalize();
		m_legendaryDressReward.m_rewardTags.Relocalize();
		m_subheadTags.Relocalize();
	}

	private void PopulateSlots()
	{
		m_accessorySlots = new AccessorySlot[3, 3];
		for (int i = 0; i < m_accessorySlots.GetLength(0); i++) {
			for (int j = 0; j < m_accessorySlots.GetLength(1); j++) {
				GameObject newSlot = Instantiate(m_accessorySlotPrefab, m_accessoryRows[i].transform);
				if (newSlot != null) {
					m_accessorySlots[i, j] = newSlot.GetComponent<AccessorySlot>();
				}
			}
		}
	}

	private void ResetStoredData()
	{
		m_rareCount = 0;
		m_legendaryCount = 0;
		m_accessoriesCount = 0;
		if (m_accessoryData.Count > 0) {
			Dictionary<GachaType, int>.KeyCollection keys = m_accessoryData.Keys;
			for (int i = 0; i < keys.Count; i++) {
				m_accessoryData[keys.ElementAt<GachaType>(i)] = 0;
			}
		}
	}

	private void GetProductData(ShopManager.IapProduct product)
	{
		List<ShopManager.IapItem> items = product.items;
		int sum = 0;
		for (int i = 0; i < items.Count; i++) {
			if (items[i].type == "gacha") {
				// Enum.Parse throws if the gacha string is not a GachaType name.
				GachaType gachaType = (GachaType)System.Enum.Parse(typeof(GachaType), items[i].gacha);
				// Without server info every gacha item is skipped, so sum stays 0 and all reward
				// blocks are hidden.
				if (m_galvodorApiGeneral.ServerInfo != null) {
					GalvodorApiGeneral.GachaData gachaInfo = m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(gachaType);
					if (gachaInfo != null) {
						int multiplier = items[i].quantity;
						// For example, quantity 2 of a gacha with 3 prizes adds 6.
						sum += (gachaInfo.prizes.Count * multiplier);
						CalculateItemsData(gachaInfo, multiplier);
					}
				}
			}
		}
		m_subheadTags.SetVariable(m_subheadingTag, sum.ToString());
	}

	private void CalculateItemsData(GalvodorApiGeneral.GachaData gachaInfo, int quantity)
	{
		switch (gachaInfo.type) {
			case GachaType.Shoes:
			case GachaType.Hair:
			case GachaType.Makeup:
			case GachaType.Amulet:
			case GachaType.Accessory:
				int totalAccessories = gachaInfo.prizes.Count * quantity;

				// Several items of the same type in one product add up under one key.
				if (m_accessoryData.ContainsKey(gachaInfo.type)) {
					m_accessoryData[gachaInfo.type] += totalAccessories;
				} else {
					m_accessoryData.Add(gachaInfo.type, totalAccessories);
				}
				m_accessoriesCount += 1;
				break;
			default:
				CalculateDressesData(gachaInfo, quantity);
				break;
		}
	}

	private void CalculateDressesData(GalvodorApiGeneral.GachaData gachaInfo, int quantity)
	{
		foreach (GalvodorApiGeneral.GachaPrize prize in gachaInfo.prizes) {
			foreach (GalvodorApiGeneral.GachaEntry entry in prize.entries) {
				// Only clothing entries with chance exactly 1.0 count. For example, quantity 3 of
				// a gacha with one such legendary entry adds 3 to the legendary count.
				if (entry.type == ItemType.Clothing && entry.chance == 1.0f) {
					if (entry.rarityAsEnum == ItemRarity.Rare) {
						m_rareCount += quantity;
					} else if (entry.rarityAsEnum == ItemRarity.Legendary) {
						m_legendaryCount += quantity;
					}
				}
			}
		}
	}

	private void ViewAppropriateRewards()
	{
		if (m_legendaryCount != 0) {
			m_legendaryDressReward.m_rewardTags.SetVariable(m_rewardCountTag, m_legendaryCount.ToString());
		}
		m_legendaryDressReward.m_rewardObject.SetActive(!(m_legendaryCount == 0));

		if (m_rareCount != 0) {
			m_rareDressReward.m_rewardTags.SetVariable(m_rewardCountTag, m_rareCount.ToString());
		}
		m_rareDressReward.m_rewardObject.SetActive(!(m_rareCount == 0));

		if (m_accessoriesCount != 0) {
			ShowAccessoriesInfo();
		}
		m_accessoriesReward.SetActive(!(m_accessoriesCount == 0));
	}

	private void ShowAccessoriesInfo()
	{
		int maxPerRow = 0;
		// When both dress blocks are visible, only two slots per row are used; four accessory
		// types then fill rows as 2 and 2 instead of 3 and 1.
		if (m_legendaryCount > 0 && m_rareCount > 0) {
			maxPerRow = 2;
		} else {
			maxPerRow = 3;
		}
		// All slots are hidden first so that types from a previous offer don't stay visible.
		for (int i = 0; i < m_accessorySlots.GetLength(0); i++) {
			for (int j = 0; j < m_accessorySlots.GetLength(1); j++) {
				m_accessorySlots[i, j].Hide();
			}
		}
		Dictionary<GachaType, int>.KeyCollection keys = m_accessoryData.Keys;
		int row = 0, slotIndex = 0;
		foreach (GachaType type in keys) {
			int multiplier = m_accessoryData[type];
			if (multiplier > 0) {
				// The row wraps once it holds maxPerRow slots, and placement follows the
				// dictionary's key order.
				if (slotIndex == maxPerRow) {
					slotIndex = 0;
					row++;
				}
				m_accessorySlots[row, slotIndex].Show(type, multiplier);
				slotIndex++;
			}
		}
	}

}
