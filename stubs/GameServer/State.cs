// Stand-in of the game's server: the in-memory state (profiles, weekly buckets, SDK users) and the settings it answers from.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

// A player profile: credentials, the ProfileInfo fields the client reads, inventory and side data.
public class Profile
{
	public string Id, ProfileId, Secret, GdprToken;
	// The data deletion asked for on the privacy page ("pending", or null) and its cancellation deadline.
	public string GdprDeletion;
	public int GdprDeadline;
	// The client's ProfileInfo, field for field.
	public JObject Info;
	public Dictionary<string, int> Inventory = new Dictionary<string, int>();
	public List<JObject> Messages = new List<JObject>();
	public HashSet<string> FinishedChallenges = new HashSet<string>(), RedeemedCodes = new HashSet<string>();
	public int DailyChallengesEndTime, LastLogin, Training, Rehearsal, Show;
	public bool StartingInventoryGiven;
	public string Appstore, Device, AdvertisingId;

	public int Int(string key) => (int?)Info[key] ?? 0;
	[JsonIgnore] public int HardCurrency { get => Int("hardcurrency"); set => Info["hardcurrency"] = value; }
	[JsonIgnore] public double Fans { get => (double?)Info["fans"] ?? 0; set => Info["fans"] = value; }
	[JsonIgnore] public JObject Kv => (JObject)Info["kv"];
}

// One weekly leaderboard bucket: scores and metadata per profile id.
public class Bucket
{
	public string Id;
	public int EndTime;
	public Dictionary<string, double> Scores = new Dictionary<string, double>();
	public Dictionary<string, JObject> Metadata = new Dictionary<string, JObject>();
	public HashSet<string> Harvested = new HashSet<string>();
	// Each player's league tier during this week.
	public Dictionary<string, int> Tiers = new Dictionary<string, int>();
}

// A user of the SDK's remote service.
public class SdkUser
{
	public string UserId, UserName, Email, Password;
	public List<JObject> Credentials = new List<JObject>();
	public JObject Settings = new JObject();
}

// What the server hands out; tests may change any of it before or while the client runs.
public class ServerConfig
{
	// The ServerInformation of GET /general (serverTime is filled in per request).
	public JObject General = JObject.Parse(@"{
  ""minimumSupportedVersion"": ""1.0"",
  ""leaderboardRewards"": { ""rewards"": [] }, ""rankUpRewards"": { ""rewards"": [] },
  ""energyData"": { ""startingEnergy"": 50, ""maxEnergy"": 50, ""energyPerSecond"": 0.0027777778,
""trainingEnergyCost"": 5, ""rehearsalEnergyCost"": 10, ""showEnergyCost"": 15, ""refilEnergyCostHardCurrency"": 20,
""energyPerSecondTariffs"": [0.0027777778, 0.0041666667, 0.0055555556], ""maxEnergyTariffs"": [50, 60, 75] },
  ""gachaData"": [], ""showTimer"": 86400, ""showCost"": 50, ""gachaTimer"": 14400,
  ""extraDanceMoveCost1"": 50, ""extraDanceMoveCost2"": 100, ""extraDanceMoveCost3"": 200, ""extraDanceMoveCost4"": 400,
  ""autoPaymentThreshold"": 200, ""renameCost"": 200,
  ""respinCost1"": 5, ""respinCost2"": 10, ""respinCost3"": 20, ""respinCost4"": 40, ""VIPCost"": 300,
  ""proDancerCosts"": [ { ""m_proID"": ""DEFAULT"", ""m_buyCost"": 80, ""m_swapCost"": 20,
""m_strengths"": [ { ""m_chemistry"": 5, ""m_fullCost"": 30 }, { ""m_chemistry"": 20, ""m_fullCost"": 60 } ] } ],
  ""versionUpdateRewards"": [], ""cdn"": """", ""clientMetrics"": 1 }");
	public int StartingHardCurrency = 100;
	// Items ({id, quantity}) a new profile receives from /startinginventory (the catalogue's startingItems).
	public JArray StartingInventory;
	// Fame rewards ({id, type, quantity, requiredFame}), granted when fans pass requiredFame; the Jive's first move card is
	// the fame map's dance (the dance shop's settings list it as unlockable on the fame map).
	public JArray FameRewards = JArray.Parse(@"[
  { ""id"": ""HardCurrency"", ""type"": ""Currency"", ""quantity"": 10, ""requiredFame"": 500 },
  { ""id"": ""Energy"", ""type"": ""Currency"", ""quantity"": 10, ""requiredFame"": 1000 },
  { ""id"": ""HardCurrency"", ""type"": ""Currency"", ""quantity"": 20, ""requiredFame"": 1500 },
  { ""id"": ""Energy"", ""type"": ""Currency"", ""quantity"": 10, ""requiredFame"": 3000 },
  { ""id"": ""MOVECARDJV1"", ""type"": ""DanceMove"", ""quantity"": 1, ""requiredFame"": 5000 } ]");
	// Hard-currency prices by item id (/purchasableitems, /purchaseforhardcurrency).
	public Dictionary<string, int> ItemCosts = new Dictionary<string, int>();
	public JArray Iaps = new JArray(), OfferTriggers = new JArray();
	// Exclusive offers ({id, item, limit, startTime, endTime, cost}).
	public JArray Exclusives = new JArray();
	// Redeemable codes and their rewards ({id, type, quantity}; id "HardCurrency" of type Currency adds gems).
	public Dictionary<string, JArray> RedeemCodes = new Dictionary<string, JArray>
	{
		["WELCOME50"] = JArray.Parse(@"[{ ""id"": ""HardCurrency"", ""type"": ""Currency"", ""quantity"": 50 }]")
	};
	// League tiers of GET /weeklyleaderboards/league (playerInfo is filled in per profile).
	public JObject League = MakeLeague();
	// Other players ({id, name, partnerID, score}) placed in each new weekly bucket, from LeaderboardPlayers.json beside the server.
	public JArray LeaderboardPlayers = File.Exists(Path.Combine(AppContext.BaseDirectory, "LeaderboardPlayers.json"))
		? JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LeaderboardPlayers.json"))) : new JArray();
	// Gems paid for a finished challenge, by the challenge's name as the client sends it (lower case); a challenge pays once.
	public Dictionary<string, int> ChallengeRewards = new Dictionary<string, int>
	{
		["completealldailychallenges"] = 20, ["earnstars"] = 5, ["completedressrehearsals"] = 5, ["performdancesteps"] = 5, ["takeselfieinwardrobe"] = 5
	};
	// Gems paid for each level a dance rises (the client's DanceScript.HardCurrencyPerLevelUp).
	public int DanceLevelReward = 10;
	// The SDK schedule ({scheduleId, content}); null answers "noSchedule".
	public JObject SdkSchedule;
	// Item ids a gacha entry draws from, by ItemType name and rarity name.
	public JObject GachaItems = new JObject();

	// The shop's catalogue (Catalogue.json beside the server): starting items, item costs, products and gacha bags.
	public ServerConfig()
	{
		JObject catalogue = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Catalogue.json")));
		StartingInventory = (JArray)catalogue["startingItems"];
		ItemCosts = catalogue["itemCosts"].ToObject<Dictionary<string, int>>();
		Iaps = (JArray)catalogue["iaps"];
		OfferTriggers = (JArray)catalogue["offerTriggers"];
		Exclusives = (JArray)catalogue["exclusives"];
		General["gachaData"] = catalogue["gachaData"];
		GachaItems = (JObject)catalogue["items"];
	}

	// Three tiers of ten positions: 1st moves up a tier with 50 gems, 2nd and 3rd with 20 gems, the
	// rest stay; the top tier moves no one up.
	static JObject MakeLeague()
	{
		var tiers = new JArray();
		string[] names = { "Bronze League", "Silver League", "Gold League" };
		for (int t = 0; t < names.Length; t++)
		{
			var positions = new JArray();
			for (int i = 0; i < 10; i++)
			{
				var rewards = new JArray();
				if (i < 3) rewards.Add(new JObject { ["type"] = "Currency", ["id"] = "HardCurrency", ["quantity"] = i == 0 ? 50 : 20 });
				positions.Add(new JObject { ["tierUp"] = i < 3 && t + 1 < names.Length, ["rewards"] = rewards });
			}
			tiers.Add(new JObject { ["id"] = t + 1, ["name"] = names[t], ["positions"] = positions });
		}
		return new JObject { ["leagueVersion"] = 1, ["id"] = "league1", ["tiers"] = tiers };
	}
}
