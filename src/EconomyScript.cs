/*
 * Holds the game's economy configuration as inspector-editable data and exports it as a JavaScript
 * module. SaveToJson rebuilds the inventory lists from the female and male customisation data and
 * the dance card data. It then tops up the first lifetime challenge set with dance-level and
 * version-update challenges. Next it serialises m_economyContent with JsonUtility and writes the
 * result prefixed by a module.exports assignment. After writing, it empties the generated
 * inventory lists and removes the challenges appended past the original count, while rewards
 * overwritten on existing challenges stay changed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using DanceType = DanceScript.DanceType;
using MoveType = DanceScript.MoveType;
using FullInspector;
using System;

public class EconomyScript : BaseBehavior
{
    /// <summary>
    /// An item the player owns from the start. Only the clothing walker and the free first dance
    /// move fill these here, and this code leaves their version fields at zero.
    /// </summary>
    [System.Serializable]
    public class StartingItem
    {
        public string id;
        public int quantity;
		public int minVersion;
		public int maxVersion;
		public string sku = "GLOBAL"; // UK, INDIA, USA or GLOBAL
    }

    [System.Serializable]
    public class GachaEntry
    {
        public ItemType type;
        public ItemRarity rarity;
        public int quantity;
        [InspectorRange (0.0f, 1.0f)]public float chance;
        public string m_tagRegex; // Machts regexp
		public int prizeLink = -1;
    }

    [System.Serializable]
    public class GachaPrize
    {
        // each of these entries is an individual prize on the card.
		public List<GachaEntry> entries;
    }

    /// <summary>
    /// Before serialisation, copies the gacha type's enum name into the private name field, so the
    /// written data carries a readable label beside type. Nothing is restored on deserialisation.
    /// </summary>
    [System.Serializable]
    public class GachaDefinition : ISerializationCallbackReceiver
    {
        public GachaType type;
        public int cost;
        public bool usesTimer;
		public List<GachaPrize> prizes;

		[SerializeField] private string name;

		public void OnBeforeSerialize()
		{
			name = type.ToString();
		}

		public void OnAfterDeserialize()
		{
		}
    }

    [System.Serializable]
    public class DanceCardEntry
    {
        public MoveType moveType;
        public int Cost;
    }

    [System.Serializable]
    public class DanceDefinition
    {
        public DanceType danceType;
        public List<DanceCardEntry> moves;
    }

    [System.Serializable]
    public class InventoryItem
    {
		public string id;
		public ItemType type;
		public ItemRarity rarity;
		public int hardCurrencyCost;
        public int minVersion;
        public int maxVersion;
        public int fromTimestamp;
        public int toTimestamp;
		public bool localTimeGacha;
		// 0 means available from any version, > 0 means gacha is not available from
		// any version lower than this value
        public int gachaAvailableVersion;
		public string sku = "GLOBAL"; // UK, INDIA, USA or GLOBAL
		public string tags = string.Empty;
		public int hardCurrencyConversionValue;
		public bool locked;
    }

    [System.Serializable]
    public class InventoryData
    {
        public List<StartingItem> startingItems;
        public List<InventoryItem> items;
    }

	[System.Serializable]
	public class ChallengeDefinition
	{
		public string challengeId;
		public int hardCurrencyReward;
	}

	[System.Serializable]
	public class VersionedChallengeDefinitions
	{
		public int minVersion;
		public List<ChallengeDefinition> challenges;
	}

	[System.Serializable]
	public class EconomyContent
	{
		public string minimumSupportedVersion;
        public LeaderboardRewards leaderboardRewards;
        public SKURankUpRewardsContainer rankUpRewards;
        public EnergyData energyData;
		
		/// <summary>
		/// Hidden in the inspector because SaveToJson fills both of its lists just before export
		/// and empties them right after.
		/// </summary>
		[HideInInspector] public InventoryData inventoryData;

        public int gachaTimer;
        public int showTimer;
        public int showCost;
        public int extraDanceMoveCost1;
        public int extraDanceMoveCost2;
        public int extraDanceMoveCost3;
        public int extraDanceMoveCost4;
		public int autoPaymentThreshold;
        public int renameCost;
		public int respinCost1;
        public int respinCost2;
        public int respinCost3;
        public int respinCost4;
		public int VIPCost;
		public List<VersionUpdate> versionUpdateRewards;

		[Range(0.0f, 86400.0f)]
		public int dailyChallengeMinimumDuration;

		[InspectorDatabaseEditor]
		public List<GachaDefinition> gachaDefinitions;

		[InspectorDatabaseEditor]
		public List<VersionedChallengeDefinitions> dailyChallengeDefinitions;

		[InspectorDatabaseEditor]
		public List<VersionedChallengeDefinitions> lifetimeChallengeDefinitions;

		[InspectorDatabaseEditor]
		public List<ProDancerCosts> proDancerCosts;
	}

	public CharacterCustomisationData			m_femaleCustomisationData;
	public CharacterCustomisationData			m_maleCustomisationData;
	public List<DanceDefinition>                m_danceCardData;
	public EconomyContent                       m_economyContent;

	[InspectorButton]
	[InspectorOrder(0)]
    public void SaveToJson()
    {
		// Remembered so the challenges appended by the Populate calls can be cut off again after
		// export. Like those calls, this needs at least one entry in lifetimeChallengeDefinitions.
		int originalChallengeCount = m_economyContent.lifetimeChallengeDefinitions[0].challenges.Count;

		PopulateInventoryData();
		PopulateDanceLevelChallenges();
		PopulateVersionUpdateReward();

		string json = JsonUtility.ToJson(m_economyContent, true);

		// Wraps the JSON in a module assignment, so the file reads const proto = module.exports =
		// {...};
		json = "const proto = module.exports = " + json + ";";

		//Save to file
		TextWriter tw = new StreamWriter("Assets/WebPlayerTemplates/Json/economy.js");
		tw.Write (json);
		tw.Close ();

		// Emptied after writing; the next export regenerates both lists from the customisation and
		// dance data.
		m_economyContent.inventoryData.startingItems.Clear();
		m_economyContent.inventoryData.items.Clear();

		// Example: with 10 challenges before, 4 new dance-level ids and 2 new version ids, the
		// count is 16, toRemove is 6, and RemoveRange(10, 6) leaves the first 10. Rewards
		// overwritten on ids that already existed are not reverted.
		int toRemove = m_economyContent.lifetimeChallengeDefinitions[0].challenges.Count - originalChallengeCount;

		if (toRemove > 0) {
			m_economyContent.lifetimeChallengeDefinitions[0].challenges.RemoveRange (
				originalChallengeCount, toRemove);
		}
    }

	/// <summary>
	/// For every public dance and each level from 2 to DanceLevelsCount, makes sure a lifetime
	/// challenge with id DanceLevel + abbreviation + level exists and pays HardCurrencyPerLevelUp.
	/// Matches are updated in place, every duplicate included because the inner loop never breaks,
	/// and missing ids are appended. With DanceLevelsCount 5, each dance gets four ids, ending in 2
	/// through 5, and level 1 gets none.
	/// </summary>
	private void PopulateDanceLevelChallenges()
	{
        List<ChallengeDefinition> lifetimeChallenges = m_economyContent.lifetimeChallengeDefinitions[0].challenges;

        foreach (DanceType dance in DanceScript.m_dancesForPublic)
        {
            for (int i = 2; i <= DanceScript.DanceLevelsCount; ++i)
            {
                bool found = false;
                string id = "DanceLevel" + DanceScript.DanceToDanceNameAbbreviation(dance) + i;
                for (int j = 0; j < lifetimeChallenges.Count; ++j)
                {
                    ChallengeDefinition challenge = lifetimeChallenges[j];
                    if (challenge.challengeId == id)
                    {
                        found = true;
                        challenge.hardCurrencyReward = DanceScript.HardCurrencyPerLevelUp;
                    }
                }

                if (!found)
                {
                    ChallengeDefinition newChallenge = new ChallengeDefinition();
                    newChallenge.challengeId = id;
                    newChallenge.hardCurrencyReward = DanceScript.HardCurrencyPerLevelUp;
                    lifetimeChallenges.Add(newChallenge);
                }
            }
        }
	}

	/// <summary>
	/// Same upsert as the dance-level pass, keyed VersionUpdate + Version and paying each entry's
	/// Reward. New challenges are added to the same list that is searched, so if two entries share
	/// a version, the later reward ends up on the single challenge.
	/// </summary>
	private void PopulateVersionUpdateReward()
	{
        List<ChallengeDefinition> lifetimeChallenges = m_economyContent.lifetimeChallengeDefinitions[0].challenges;

		foreach (var item in m_economyContent.versionUpdateRewards)
		{
			string id = "VersionUpdate" + item.Version;

			bool found = false;
			for (int j = 0; j < lifetimeChallenges.Count; ++j)
			{
				ChallengeDefinition challenge = lifetimeChallenges[j];
				if (challenge.challengeId == id)
				{
					found = true;
					challenge.hardCurrencyReward = item.Reward;
				}
			}

			if (!found)
			{
				ChallengeDefinition newChallenge = new ChallengeDefinition();
				newChallenge.challengeId = "VersionUpdate" + item.Version;
				newChallenge.hardCurrencyReward = item.Reward;
				m_economyContent.lifetimeChallengeDefinitions[0].challenges.Add(newChallenge);
			}
		}
	}

	/// <summary>
	/// Builds one InventoryItem from the given fields and appends it to inventoryData.items, which
	/// PopulateInventoryData must have created first. The SKU enum becomes its uppercase text, and
	/// any value other than UK, INDIA or USA is stored as GLOBAL.
	/// </summary>
	private void AddInventoryItemToEconomyContent(string id, ItemType type, ItemRarity rarity, int hardCurrencyCost,
		SKUMode sku ,int minVersion, int maxVersion, int availableFromTimestamp, int availableToTimestamp, bool localTimeGacha, 
		int gachaAvailableVersion,
		string tags, int hardCurrencyConversionValue,
		bool locked)
    {
        InventoryItem item = new InventoryItem();
        item.id = id;
        item.type = type;
        item.rarity = rarity;
        item.hardCurrencyCost = hardCurrencyCost;
        item.fromTimestamp = availableFromTimestamp;
        item.toTimestamp = availableToTimestamp;
		item.localTimeGacha = localTimeGacha;
        item.minVersion = minVersion;
        item.maxVersion = maxVersion;
        item.gachaAvailableVersion = gachaAvailableVersion;

		switch (sku)
		{
		case SKUMode.UK:
			item.sku = "UK";
			break;
		case SKUMode.INDIA:
			item.sku = "INDIA";
			break;
		case SKUMode.USA:
			item.sku = "USA";
			break;
		default:
			item.sku = "GLOBAL";
			break;
		}
		item.tags = tags;
		item.hardCurrencyConversionValue = hardCurrencyConversionValue;
		item.locked = locked;
        m_economyContent.inventoryData.items.Add(item);
    }

	/// <summary>
	/// Walks each non-null recipe collection of one character's data. Clothes follow the clothing
	/// rules; accessories, amulets, shoes, hair colours, hair, makeup and eye colours all go
	/// through AddItemsToEconomy and end up typed Accessory.
	/// </summary>
	private void AddCustomisationData(CharacterCustomisationData data)
	{
		if (data.m_clothes != null)
		{
			AddClothesToEconomy(data.m_clothes.GetEnumerator());
		}
		if (data.m_accessories != null)
		{
			AddItemsToEconomy<AccessoryRecipe>(data.m_accessories.GetEnumerator());
		}
		if (data.m_amulets != null)
		{
			AddItemsToEconomy<AccessoryRecipe>(data.m_amulets.GetEnumerator());
		}
		if (data.m_shoes != null)
		{
			AddItemsToEconomy<ShoesRecipe>(data.m_shoes.GetEnumerator());
		}
		if (data.m_hair != null)
		{
			AddItemsToEconomy<HairColorRecipe>(data.m_hair.GetColourEnumerator());
			AddItemsToEconomy<HairRecipe>(data.m_hair.GetEnumerator());
		}
		if (data.m_makeup != null)
		{
			AddItemsToEconomy<MakeupRecipe>(data.m_makeup.GetEnumerator());
		}
		if (data.m_head != null)
		{
			AddItemsToEconomy<EyeColorRecipe>(data.m_head.GetEyeEnumerator());
		}
	}

    /// <summary>
    /// Replaces both inventory lists with new ones, then fills them from the female data, then the
    /// male data, and finally adds one Common DanceMove item per dance card entry priced at its
    /// Cost. Nothing here removes duplicates, so a key present in both genders' data yields two
    /// items.
    /// </summary>
    private void PopulateInventoryData()
    {
        m_economyContent.inventoryData.startingItems = new List<StartingItem>();
        m_economyContent.inventoryData.items = new List<InventoryItem>();

        CharacterCustomisationData femaleData = m_femaleCustomisationData;
        AddCustomisationData(femaleData);

        CharacterCustomisationData maleData = m_maleCustomisationData;
        AddCustomisationData(maleData);

        foreach (DanceDefinition danceDef in m_danceCardData)
        {
            foreach (DanceCardEntry move in danceDef.moves)
            {
                string id = DanceScript.GenerateUniqueID(move.moveType);
                InventoryItem item = new InventoryItem();
                item.id = id;
                item.type = ItemType.DanceMove;
                item.rarity = ItemRarity.Common;
                item.hardCurrencyCost = move.Cost;
                m_economyContent.inventoryData.items.Add(item);

                // Only this move becomes a starting item, with quantity 1 and the default GLOBAL
                // sku.
                if (move.moveType == MoveType.QuickstepHopScotch)
                {
                    // the first dance move is free. :)
                    StartingItem startItem = new StartingItem();
                    startItem.id = item.id;
                    startItem.quantity = 1;
                    m_economyContent.inventoryData.startingItems.Add(startItem);
                }
            }
        }
    }

	private void CheckIfCorrectTimeStamp(string id, CustomDataBase clothing)
	{
		if (clothing.m_outfitTags.Contains("Christmas")) {
			if (clothing.m_availableFromTimestamp != 1543626000 /* Saturday, December 1, 2018 1:00:00 AM UTC */ || 
				clothing.m_availableToTimestamp != 1546304400 /* Tuesday, January 1, 2019 1:00:00 AM UTC */) {
                Debug.LogError("-=-=-=-=-=-=-=-=-= " + id);
			}
		}
	}

	/// <summary>
	/// Skips practice-only and locked clothing. Items unlocked by default also become starting
	/// items with quantity 1 and the same SKU text mapping. Every remaining item is added as
	/// Clothing at hard currency cost 0, with its dance name appended to its tags: tags "a b"
	/// become "a b &lt;dance&gt;", and empty tags become just "&lt;dance&gt;".
	/// </summary>
	private void AddClothesToEconomy(IEnumerator<KeyValuePair<string, ClothingRecipe>> itor)
	{
		while (itor.MoveNext())
		{
			var pair = itor.Current;
			// Locked items never get past this check, so the locked flag passed on below is always
			// false for clothing.
			if (!pair.Value.m_practiceOnly && !pair.Value.m_locked)
			{
				if (pair.Value.m_unlockedByDefault)
				{
					StartingItem item = new StartingItem();
					item.id = pair.Key;

					switch (pair.Value.m_sku)
					{
					case SKUMode.UK:
						item.sku = "UK";
						break;
					case SKUMode.INDIA:
						item.sku = "INDIA";
						break;
					case SKUMode.USA:
						item.sku = "USA";
						break;
					default:
						item.sku = "GLOBAL";
						break;
					}

					item.quantity = 1;
					m_economyContent.inventoryData.startingItems.Add(item);
				}

				string tags = pair.Value.m_outfitTags;

				if (string.IsNullOrEmpty(tags))
				{
					tags = pair.Value.m_dance.ToString();
				}
				else
				{
					tags = tags + " " + pair.Value.m_dance.ToString();
				}

				AddInventoryItemToEconomyContent(pair.Key, ItemType.Clothing, pair.Value.m_rarity, 0, pair.Value.m_sku,
				pair.Value.m_minVersion, pair.Value.m_maxVersion, pair.Value.m_availableFromTimestamp, 
					pair.Value.m_availableToTimestamp, pair.Value.m_localTimeGacha, 
				pair.Value.m_gachaAvailableVersion, tags, pair.Value.m_hardCurrencyConversionValue, pair.Value.m_locked);
			}
		}
	}

	/// <summary>
	/// Adds only items with a positive hard currency cost, so free recipes never reach the
	/// inventory. The key's text before its first digit is appended to the tags: key "hat12" with
	/// tags "red" gives "red hat". A key with no digit leaves the tags unchanged, and a key
	/// starting with a digit appends an empty word after a space.
	/// </summary>
	private void AddItemsToEconomy<T>(IEnumerator<KeyValuePair<string, T>> itor) where T : CustomDataBase
	{
		while (itor.MoveNext())
		{
			var pair = itor.Current;
			if (pair.Value.m_hardCurrencyCost > 0)
			{
				string tags = pair.Value.m_outfitTags;

				int indexOfDigit = pair.Key.IndexOfAny("0123456789".ToCharArray());

				if (indexOfDigit > -1)
				{
					string namePart = pair.Key.Substring(0, indexOfDigit);
					if (string.IsNullOrEmpty(tags))
					{
						tags = namePart;
					}
					else
					{
						tags = tags + " " + namePart;
					}
				}
					
				AddInventoryItemToEconomyContent (pair.Key, ItemType.Accessory, pair.Value.m_rarity,
					pair.Value.m_hardCurrencyCost, pair.Value.m_sku, pair.Value.m_minVersion, pair.Value.m_maxVersion,
					pair.Value.m_availableFromTimestamp, pair.Value.m_availableToTimestamp, 
					pair.Value.m_localTimeGacha, 
					pair.Value.m_gachaAvailableVersion, tags, pair.Value.m_hardCurrencyConversionValue,
					pair.Value.m_locked);
			}
		}
	}
}
