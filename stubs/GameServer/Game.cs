// Stand-in of the game's server: the game's routes (profiles, inventory, leaderboards, shop), answered from the in-memory state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

public partial class Server
{
	// Exclusive offers sold, by offer id.
	public readonly Dictionary<string, int> ExclusiveSales = new Dictionary<string, int>();
	// Store transactions paid for; only a test's own call adds one, so every other receipt stays unverified.
	public readonly HashSet<string> PaidTransactions = new HashSet<string>();
	readonly Random m_random = new Random();

	JObject Energy => (JObject)Config.General["energyData"];
	int Cost(string key) => (int?)Config.General[key] ?? 0;

	// Creates a profile as POST /profiles/create does (tests may call it directly).
	public Profile CreateProfile()
	{
		int now = Now();
		var p = new Profile { Id = NewKey(16), ProfileId = NewKey(12), Secret = NewKey(24) };
		p.Info = new JObject
		{
			["owner"] = p.Id, ["profile"] = p.ProfileId, ["playerName"] = "", ["hardcurrency"] = Config.StartingHardCurrency,
			["character"] = new JObject(), ["energy"] = (float?)Energy["startingEnergy"] ?? 0, ["energyRateTariff"] = -1, ["energyMaxTariff"] = -1,
			["energyTime"] = now, ["gachaTime"] = 0, ["objectives"] = new JObject(), ["analytics"] = new JObject(),
			["segments"] = new JObject { ["country"] = "", ["catalogue"] = "" }, ["fans"] = 0.0, ["ftue"] = "", ["stars"] = 0,
			["lastShowTime"] = 0, ["creationTime"] = now, ["timezone"] = 0, ["kv"] = new JObject(), ["pendingBuckets2"] = new JArray(),
			["leagueTierId"] = 1, ["dev"] = false, ["lbType"] = "", ["sku"] = "", ["version"] = 0
		};
		Profiles[p.ProfileId] = p;
		return p;
	}

	static Reply Blob(Profile p, JObject more = null) => Ok(Merge(new JObject { ["profile"] = p.Info.DeepClone() }, more));
	static JObject Merge(JObject a, JObject b) { if (b != null) a.Merge(b); return a; }
	static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? null : (string)t;
	static JObject Rewards(JArray items) => new JObject { ["inventoryRewards"] = items };

	// Energy: stored value and time, recharged at the tariff's rate up to the tariff's maximum.
	float Tariff(Profile p, string tariff, string list, string plain)
	{
		int i = p.Int(tariff);
		return Energy[list] is JArray a && i >= 0 && i < a.Count ? (float)a[i] : (float?)Energy[plain] ?? 0;
	}

	public float EnergyNow(Profile p)
	{
		float e = (float)p.Info["energy"], max = Tariff(p, "energyMaxTariff", "maxEnergyTariffs", "maxEnergy");
		return e >= max ? e : Math.Min(max, e + (Now() - p.Int("energyTime")) * Tariff(p, "energyRateTariff", "energyPerSecondTariffs", "energyPerSecond"));
	}

	Reply SetEnergy(Profile p, float value) { p.Info["energy"] = Math.Max(0f, value); p.Info["energyTime"] = Now(); return Blob(p); }

	// Reward types arrive as ItemType names or numbers.
	static readonly string[] s_itemTypes = { "DanceMove", "Clothing", "Currency", "Gacha", "SingleSpin", "Trophy", "Accessory", "ProDancer" };
	static string TypeName(JToken t) => t?.Type == JTokenType.Integer && (int)t >= 0 && (int)t < s_itemTypes.Length ? s_itemTypes[(int)t] : Str(t);

	static void AddItem(Profile p, string id, int quantity) { if (id != null) p.Inventory[id] = p.Inventory.GetValueOrDefault(id) + quantity; }

	// Applies one reward ({id, type, quantity}); gives back the client's InventoryReward for it.
	JObject Grant(Profile p, JToken r, string type = null)
	{
		string id = Str(r["id"]);
		int quantity = (int?)r["quantity"] ?? 1;
		type = TypeName(r["type"]) ?? type;
		if (type == "Currency" && id == "Energy") SetEnergy(p, EnergyNow(p) + quantity);
		else if (type == "Currency") p.HardCurrency += quantity;
		else AddItem(p, id, quantity);
		return new JObject { ["id"] = id, ["type"] = Math.Max(0, Array.IndexOf(s_itemTypes, type)), ["quantity"] = quantity };
	}

	void AddFans(Profile p, double amount)
	{
		double before = p.Fans;
		p.Fans = before + amount;
		foreach (JToken r in Config.FameRewards)
			if ((double)r["requiredFame"] > before && (double)r["requiredFame"] <= p.Fans) Grant(p, r);
	}

	JObject InventoryJson(Profile p) => new JObject
	{
		["success"] = true, ["items"] = new JArray(p.Inventory.Select(kv => new JObject { ["id"] = kv.Key, ["quantity"] = kv.Value }))
	};

	static JObject Cached(string url, JObject content) => new JObject { ["url"] = url, ["cacheControl"] = "max-age=10", ["content"] = content.ToString(Formatting.None) };

	// A price sent as a bare number, or as {cost, kv}.
	static int Price(Req r) => r.Json?.Type == JTokenType.Integer ? (int)r.Json : r.I("cost", -1);

	Reply Pay(Profile p, int cost, Action then = null)
	{
		if (cost < 0 || p.HardCurrency < cost) return Fail(200, "not enough currency");
		p.HardCurrency -= cost;
		then?.Invoke();
		return Blob(p);
	}

	// The privacy page of the profile holding the token, with its deletion request button; an unknown token gets 404.
	Reply PrivacyPage(string token, Action<Profile> act)
	{
		Profile p = Profiles.Values.FirstOrDefault(q => q.GdprToken == token);
		if (p == null) return Fail(404, "unknown token");
		act?.Invoke(p);
		string body = p.GdprDeletion == null ? "<form method=\"post\" action=\"/privacy/" + token + "/delete\"><button>Delete my data</button></form>"
			: "<p>Your data will be deleted after " + DateTimeOffset.FromUnixTimeSeconds(p.GdprDeadline).UtcDateTime.ToString("u") + " unless you cancel in the game.</p>";
		return new Reply { Bytes = System.Text.Encoding.UTF8.GetBytes("<html><body><h1>Privacy policy</h1>" + body + "</body></html>"), ContentType = "text/html" };
	}

	void MergeKv(Req r) { foreach (var kv in r.J("kv") as JObject ?? new JObject()) r.Me.Kv[kv.Key] = kv.Value; }

	Reply Set(Req r, string field, JToken value) { r.Me.Info[field] = value; return Blob(r.Me); }

	void AddGameRoutes()
	{
		Add("GET", "/general", false, r => Ok(new JObject { ["info"] = Merge((JObject)Config.General.DeepClone(), new JObject { ["serverTime"] = Now() }) }));
		Add("POST", "/profiles/create", false, r =>
		{
			Profile p = CreateProfile();
			return Ok(new JObject { ["id"] = p.Id, ["profile"] = p.ProfileId, ["secret"] = p.Secret, ["lastLogin"] = 0 });
		});
		Add("GET", "/purchasableitems/{p}/costs", false, r => Ok(new JObject
		{
			["items"] = new JArray(Config.ItemCosts.Select(kv => new JObject { ["id"] = kv.Key, ["hardCurrencyCost"] = kv.Value }))
		}));
		// Quality reports are summed per device; the client divides by reportCount.
		Add("POST", "/qualitysettings", true, r =>
		{
			string model = r.S("deviceModel") ?? "";
			JObject q = QualityReports.GetValueOrDefault(model) ?? new JObject { ["deviceModel"] = model };
			QualityReports[model] = q;
			q["qualityLevel"] = q.Value<int>("qualityLevel") + r.I("currentQuality");
			q["clothQuality"] = q.Value<int>("clothQuality") + r.I("currentClothQuality");
			q["targetFramerate"] = q.Value<int>("targetFramerate") + r.I("currentTargetFramerate");
			q["reportCount"] = q.Value<int>("reportCount") + 1;
			return Ok();
		});
		Add("GET", "/qualitysettings/{id}", false, r => QualityReports.TryGetValue(r["id"], out JObject q) ? Ok(new JObject { ["info"] = q.DeepClone() }) : Fail(200, "no reports"));
		Add("GET", "/iaps/{store}/{sku}", false, r => Ok(new JObject { ["iaps"] = Config.Iaps.DeepClone(), ["displayOffer"] = false }));

		// ---- profile ----
		Add("GET", "/profiles/{p}", true, r => Blob(r.Me));
		Add("POST", "/profiles/{p}/startinginventory", true, r =>
		{
			if (!r.Me.StartingInventoryGiven) foreach (JToken i in Config.StartingInventory) Grant(r.Me, i, "Clothing");
			r.Me.StartingInventoryGiven = true;
			return Ok(InventoryJson(r.Me));
		});
		Add("PUT", "/profiles/{p}/timezone", true, r => Set(r, "timezone", r.I("timezone")));
		Add("PUT", "/profiles/{p}/setfilterinfo", true, r => { r.Me.Info["sku"] = r.S("sku") ?? ""; return Set(r, "version", r.I("version")); });
		Add("POST", "/combi/{p}/login", true, r =>
		{
			Profile p = r.Me;
			if (r.J("filterInfo") is JObject f) { p.Info["sku"] = Str(f["sku"]) ?? ""; p.Info["version"] = (int?)f["version"] ?? 0; }
			if ((bool?)r.J("setTimezone") == true) p.Info["timezone"] = r.I("timezone");
			p.Appstore = r.S("appstore"); p.Device = r.S("device"); p.AdvertisingId = r.S("advertisingId"); p.LastLogin = Now();
			return Ok(new JObject
			{
				["responses"] = new JArray(
					Cached("/profiles/" + p.ProfileId, new JObject { ["success"] = true, ["profile"] = p.Info.DeepClone() }),
					Cached("/inventories/" + p.ProfileId, InventoryJson(p)),
					Cached("/profiles/" + p.ProfileId + "/famerewards", new JObject { ["success"] = true, ["rewards"] = Config.FameRewards.DeepClone() }))
			});
		});
		// BatchPost: stars, fans, unlocks, messages and objectives in one post.
		Add("POST", "/combi/{p}/post", true, r =>
		{
			Profile p = r.Me;
			p.Info["stars"] = p.Int("stars") + r.I("stars");
			foreach (JToken f in r.A("fans")) AddFans(p, (double?)f["fans"] ?? 0);
			foreach (JToken i in r.A("itemUnlocks")) AddItem(p, Str(i["id"]), (int?)i["quantity"] ?? 0);
			foreach (JObject m in r.A("privateMessages").OfType<JObject>()) { m["timestamp"] = Now(); p.Messages.Add(m); }
			if ((bool?)r.J("setObjectives") == true && r.J("objectives") is JObject o) p.Info["objectives"] = o;
			var responses = new JArray();
			if ((bool?)r.J("getInventory") == true) responses.Add(Cached("/inventories/" + p.ProfileId, InventoryJson(p)));
			return Blob(p, new JObject { ["failedItems"] = new JArray(), ["responses"] = responses });
		});
		Add("GET", "/profiles/{p}/messages/{type}", true, r => Ok(new JObject { ["messages"] = new JArray(r["type"] == "private" ? r.Me.Messages.Select(m => m.DeepClone()) : Enumerable.Empty<JToken>()) }));
		Add("POST", "/profiles/{p}/energytariffs", true, r =>
		{
			r.Me.Info["energy"] = EnergyNow(r.Me); r.Me.Info["energyTime"] = Now();
			r.Me.Info["energyRateTariff"] = r.I("energyRateTariff", -1);
			return Set(r, "energyMaxTariff", r.I("EnergyMaxTariff", r.I("energyMaxTariff", -1)));
		});
		Add("PUT", "/profiles/{p}/stars", true, r => Set(r, "stars", r.I("stars")));
		Add("POST", "/profiles/{p}/stars", true, r => Set(r, "stars", r.Me.Int("stars") + r.I("stars")));
		Add("PUT", "/profiles/{p}/kv/update", true, r => { MergeKv(r); return Blob(r.Me); });
		Add("POST", "/profiles/{p}/segments", true, r =>
		{
			r.Me.Info["segments"]["catalogue"] = r.S("catalogue") ?? "";
			return Ok(new JObject { ["segments"] = r.Me.Info["segments"].DeepClone() });
		});
		Add("PUT", "/profiles/{p}/analytics", true, r =>
		{
			if (r.Json is JObject a) r.Me.Info["analytics"] = a;
			return Ok(new JObject { ["data"] = r.Me.Info["analytics"].DeepClone() });
		});
		Add("PUT", "/profiles/{p}/character", true, r => Set(r, "character", r.J("character") as JObject ?? r.Me.Info["character"]));
		Add("PUT", "/profiles/{p}/objectives", true, r => Set(r, "objectives", r.Json as JObject ?? r.Me.Info["objectives"]));
		Add("PUT", "/profiles/{p}/ftue", true, r => Set(r, "ftue", r.S("ftue") ?? ""));
		Add("PUT", "/profiles/{p}/playerName", true, r => Set(r, "playerName", r.S("playerName") ?? ""));
		Add("POST", "/profiles/{p}/setfans", true, r => Set(r, "fans", (double?)r.J("fans") ?? 0));
		Add("POST", "/profiles/{p}/giveCurrency", true, r => Set(r, "hardcurrency", r.Me.HardCurrency + r.I("amount")));
		Add("POST", "/profiles/{p}/dilemma/energy", true, r => SetEnergy(r.Me, EnergyNow(r.Me) + r.F("energy")));
		Add("POST", "/profiles/{p}/drainenergy", true, r => SetEnergy(r.Me, EnergyNow(r.Me) - r.F("energy")));
		Add("POST", "/profiles/{p}/purchaseenergy", true, r => Pay(r.Me, (int?)Energy["refilEnergyCostHardCurrency"] ?? 0, () =>
		{
			// A refill tops the energy up to the tariff's maximum, never past it.
			float energy = EnergyNow(r.Me);
			SetEnergy(r.Me, Math.Max(energy, Math.Min(energy + r.F("energy"), Tariff(r.Me, "energyMaxTariff", "maxEnergyTariffs", "maxEnergy"))));
		}));
		Add("POST", "/profiles/{p}/purchaseGeneral", true, r => Pay(r.Me, Price(r), () => MergeKv(r)));
		Add("POST", "/profiles/{p}/purchaseDanceMoves", true, r => Pay(r.Me, Price(r)));
		Add("POST", "/profiles/{p}/show/purchase", true, r => Pay(r.Me, Cost("showCost"), () => r.Me.Info["lastShowTime"] = 0));
		Add("PUT", "/profiles/{p}/show/v2", true, r => Set(r, "lastShowTime", Now()));
		// A dance session's energy: "training", "rehearsal" or "show"; valid tells whether there was enough.
		Add("POST", "/profiles/{p}/energy", true, r =>
		{
			string loop = r.S("coreLoopType");
			int cost = (int?)Energy[loop + "EnergyCost"] ?? 0;
			bool valid = (loop == "training" || loop == "rehearsal" || loop == "show") && EnergyNow(r.Me) >= cost;
			if (valid)
			{
				SetEnergy(r.Me, EnergyNow(r.Me) - cost);
				if (loop == "training") r.Me.Training++; else if (loop == "rehearsal") r.Me.Rehearsal++; else r.Me.Show++;
			}
			return Blob(r.Me, new JObject { ["valid"] = valid });
		});
		Add("POST", "/profiles/{p}/challenges/daily/register/{t}", true, r =>
		{
			Profile p = r.Me;
			var o = new JObject { ["dailyChallengesEndTime"] = p.DailyChallengesEndTime, ["dailyChallengesInfo"] = new JArray(), ["stateMessage"] = "ActiveChallengesExist" };
			if (p.DailyChallengesEndTime > Now()) return Reply.Of(Merge(o, new JObject { ["success"] = false }));
			p.DailyChallengesEndTime = Now() + int.Parse(r["t"], CultureInfo.InvariantCulture);
			p.FinishedChallenges.RemoveWhere(c => c.StartsWith("daily/"));
			return Ok(Merge(o, new JObject { ["dailyChallengesEndTime"] = p.DailyChallengesEndTime, ["stateMessage"] = "" }));
		});
		Add("PUT", "/profiles/{p}/challenges/{kind}/finish/{c}", true, r =>
		{
			Profile p = r.Me;
			string kind = r["kind"];
			string state = kind != "daily" && kind != "lifetime" ? "UnknownChallenge" : kind == "daily" && p.DailyChallengesEndTime <= Now() ? "NoActiveChallenges"
				: !p.FinishedChallenges.Add(kind + "/" + r["c"]) ? "ChallengeFinished" : null;
			if (state != null) return Reply.Of(new JObject { ["success"] = false, ["stateMessage"] = state });
			// A version's update reward is the lifetime challenge "VersionUpdate" + version; a dance's level, "DanceLevel" + dance + level.
			p.HardCurrency += Config.ChallengeRewards.GetValueOrDefault(r["c"]) + ((JArray)Config.General["versionUpdateRewards"])
				.Where(v => kind == "lifetime" && "versionupdate" + ((string)v["Version"]).ToLowerInvariant() == r["c"]).Sum(v => (int)v["Reward"])
				+ (kind == "lifetime" && r["c"].StartsWith("dancelevel") ? Config.DanceLevelReward : 0);
			var info = new JArray(p.FinishedChallenges.Where(c => c.StartsWith(kind + "/")).Select(c => c.Substring(kind.Length + 1)));
			return Ok(new JObject { [kind + "ChallengesInfo"] = info, ["dailyChallengesEndTime"] = p.DailyChallengesEndTime, ["stateMessage"] = "" });
		});
		Add("GET", "/profiles/{u}/statistics", true, r =>
		{
			var none = new JObject { ["training"] = 0, ["rehearsal"] = 0, ["show"] = 0 };
			// The other players of LeaderboardPlayers.json have no profile: their stats are empty.
			if (Config.LeaderboardPlayers.Any(o => Str(o["id"]) == r["u"]))
				return Ok(new JObject { ["data"] = new JObject { ["creationTime"] = 0, ["dev"] = false, ["favouriteItems"] = new JArray(), ["moveCards"] = new JArray(), ["sessions"] = none, ["maxFansFrom"] = none } });
			if (!Profiles.TryGetValue(r["u"], out Profile profile)) return Fail(404, "no such profile");
			return Ok(new JObject { ["data"] = new JObject
			{
				["creationTime"] = profile.Int("creationTime"), ["dev"] = profile.Info["dev"], ["favouriteItems"] = new JArray(), ["moveCards"] = new JArray(),
				["sessions"] = new JObject { ["training"] = profile.Training, ["rehearsal"] = profile.Rehearsal, ["show"] = profile.Show }, ["maxFansFrom"] = none
			} });
		});
		Add("GET", "/profiles/{p}/famerewards", true, r => Ok(new JObject { ["rewards"] = Config.FameRewards.DeepClone() }));
		Add("POST", "/profiles/{p}/gdprtoken", true, r => Ok(new JObject { ["token"] = r.Me.GdprToken ??= NewKey(16) }));
		// Data deletion: requested on the privacy page that the profile's token opens, pending (cancellable
		// until its deadline, two weeks on) until /gdpr/delete/cancel.
		Add("GET", "/gdpr/delete/status", true, r => Ok(r.Me.GdprDeletion == null ? new JObject { ["state"] = "none" } : new JObject
			{ ["state"] = r.Me.GdprDeletion, ["cancellationDeadline"] = DateTimeOffset.FromUnixTimeSeconds(r.Me.GdprDeadline).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") }));
		Add("POST", "/gdpr/delete/cancel", true, r => { r.Me.GdprDeletion = null; return Ok(); });
		Add("GET", "/privacy/{token}", false, r => PrivacyPage(r["token"], null));
		Add("POST", "/privacy/{token}/delete", false, r => PrivacyPage(r["token"], p => { p.GdprDeletion = "pending"; p.GdprDeadline = Now() + 14 * 24 * 3600; }));
		Add("POST", "/profiles/{p}/redeem_code", true, r =>
		{
			string code = r.S("code") ?? "";
			if (!Config.RedeemCodes.TryGetValue(code, out JArray rewards) || !r.Me.RedeemedCodes.Add(code))
				return Ok(new JObject { ["accepted"] = false, ["reason"] = rewards == null ? 1 : 3 });
			var given = new JArray(rewards.Select(i => Grant(r.Me, i)));
			return Ok(new JObject { ["accepted"] = true, ["rewards"] = Rewards(given), ["needsProfileUpdate"] = true, ["profile"] = r.Me.Info.DeepClone() });
		});
		// Store receipts cannot be checked here: only a transaction a test has marked paid is credited with its product's items.
		Add("POST", "/profiles/{p}/purchase/{store}", true, r =>
		{
			JObject product = Config.Iaps.OfType<JObject>().FirstOrDefault(i => Str(i["id"]) == r.S("id"));
			if (product == null || !PaidTransactions.Remove(r.S("transactionId") ?? "")) return Fail(200, "receipt not verified");
			foreach (JToken i in product["items"] as JArray ?? new JArray())
				if (Str(i["type"]) == "hardcurrency") r.Me.HardCurrency += (int?)i["quantity"] ?? 0; else AddItem(r.Me, Str(i["type"]), (int?)i["quantity"] ?? 1);
			return Blob(r.Me, new JObject { ["gacha"] = new JArray() });
		});

		// ---- gacha: a bag of General.gachaData (type as the client sends it); each prize draws one entry, an item of its kind and rarity from Config.GachaItems ----
		Add("POST", "/profiles/{p}/gacha", true, r =>
		{
			JObject bag = (Config.General["gachaData"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(g => Str(g["type"]) == Str(r.J("gachaType")));
			Profile p = r.Me;
			bool timed = (bool?)bag?["usesTimer"] == true, free = timed && p.Int("gachaTime") + Cost("gachaTimer") <= Now();
			int cost = free ? 0 : (int?)bag?["cost"] ?? 0;
			if (bag == null || p.HardCurrency < cost || timed && !free) return Fail(200, "no such bag, not enough currency or not yet free");
			p.HardCurrency -= cost;
			if (free) p.Info["gachaTime"] = Now();
			var given = new JArray();
			foreach (JToken prize in bag["prizes"] as JArray ?? new JArray())
			{
				var entries = (prize["entries"] as JArray ?? new JArray()).ToList();
				double roll = m_random.NextDouble() * entries.Sum(e => (double?)e["chance"] ?? 0);
				JToken pick = entries.FirstOrDefault(e => (roll -= (double?)e["chance"] ?? 0) < 0);
				if (pick != null && TypeName(pick["type"]) == "Currency") given.Add(Grant(p, new JObject { ["id"] = "HardCurrency", ["type"] = "Currency", ["quantity"] = pick["quantity"] }));
				else if (pick != null && Config.GachaItems[TypeName(pick["type"]) ?? ""]?[Str(pick["rarity"]) ?? ""] is JArray ids && ids.Count > 0)
					given.Add(Grant(p, new JObject { ["id"] = ids[m_random.Next(ids.Count)], ["type"] = pick["type"], ["quantity"] = pick["quantity"] }));
			}
			return Ok(new JObject { ["gachaData"] = new JObject { ["rewards"] = Rewards(given), ["needsProfileUpdate"] = true, ["profile"] = p.Info.DeepClone() } });
		});
		Add("PUT", "/profiles/{p}/gacha/ftue", true, r => Ok(new JObject
		{
			["gachaData"] = new JObject { ["rewards"] = Rewards(new JArray()), ["needsProfileUpdate"] = true, ["profile"] = r.Me.Info.DeepClone() }
		}));

		// ---- inventory ----
		Add("GET", "/inventories/{p}", true, r => Reply.Of(InventoryJson(r.Me)));
		Add("POST", "/inventories/{p}", true, r =>
		{
			foreach (JToken i in r.A("items")) AddItem(r.Me, Str(i["id"]), (int?)i["quantity"] ?? 0);
			return Ok(new JObject { ["failedItems"] = new JArray() });
		});
		Add("POST", "/inventories/{p}/zero", true, r =>
		{
			foreach (JToken i in r.A("items")) if (r.Me.Inventory.ContainsKey(Str(i["id"]) ?? "")) r.Me.Inventory[Str(i["id"])] = 0;
			return Ok(new JObject { ["failedItems"] = new JArray() });
		});
		Add("POST", "/profiles/{p}/purchaseforhardcurrency", true, r =>
		{
			var failed = new JArray();
			foreach (JToken i in r.A("items"))
			{
				string id = Str(i["id"]) ?? "";
				int quantity = (int?)i["quantity"] ?? 1;
				if (!Config.ItemCosts.TryGetValue(id, out int price) || price * quantity > r.Me.HardCurrency) { failed.Add(i); continue; }
				r.Me.HardCurrency -= price * quantity;
				AddItem(r.Me, id, quantity);
			}
			return Ok(new JObject { ["failedItems"] = failed });
		});

		// ---- offers, exclusives, social ----
		Add("GET", "/offers", true, r => Ok(new JObject { ["triggers"] = Config.OfferTriggers.DeepClone() }));
		Add("GET", "/exclusives/current", true, r =>
		{
			int now = Now();
			JObject current = Config.Exclusives.OfType<JObject>().FirstOrDefault(o => OnSale(o, now));
			JObject next = Config.Exclusives.OfType<JObject>().Where(o => (int?)o["startTime"] > now).OrderBy(o => (int)o["startTime"]).FirstOrDefault();
			JObject none = new JObject { ["id"] = "", ["item"] = "", ["limit"] = 0, ["startTime"] = -1, ["endTime"] = -1, ["cost"] = -1 };
			return Ok(new JObject
			{
				["current"] = current?.DeepClone() ?? none, ["next"] = next?.DeepClone() ?? none.DeepClone(),
				["currentState"] = new JObject { ["purchased"] = ExclusiveSales.GetValueOrDefault(Str(current?["id"]) ?? "") }
			});
		});
		Add("GET", "/exclusives/watch/{id}", true, r => Ok(new JObject { ["state"] = new JObject { ["purchased"] = ExclusiveSales.GetValueOrDefault(r["id"]) } }));
		Add("POST", "/exclusives/purchase/{id}", true, r =>
		{
			JObject o = Config.Exclusives.OfType<JObject>().FirstOrDefault(x => Str(x["id"]) == r["id"]);
			int sold = ExclusiveSales.GetValueOrDefault(r["id"]);
			if (o == null || !OnSale(o, Now()) || sold >= ((int?)o["limit"] ?? 0)) return Fail(200, "not available");
			return Pay(r.Me, (int?)o["cost"] ?? 0, () => { ExclusiveSales[r["id"]] = sold + 1; AddItem(r.Me, Str(o["item"]), 1); });
		});
		// Social sign-in never signs in, so no social id is linked to any profile.
		Add("POST", "/external/lookup", true, r => Ok(new JObject { ["ids"] = new JArray() }));
		foreach (string path in new[] { "/external/{t}/retrieve_id", "/external/{t}/retrieve_id/{sku}", "/external/{t}/link", "/external/updateLocal", "/external/merge" })
			Add("POST", path, true, r => Fail(200, "social accounts are not available"));

		AddLeaderboardRoutes();
	}

	static bool OnSale(JObject o, int now) => ((int?)o["startTime"] ?? 0) <= now && ((int?)o["endTime"] ?? -1) is int e && (e < 0 || e > now);

	// ---- weekly leaderboards: one bucket per week and timezone pair, ending Monday 00:00 in its earliest zone ----
	Bucket CurrentBucket(Profile p)
	{
		int pair = p.Int("timezone") / 2, minTz = pair > 0 ? pair * 2 : pair * 2 - 1;
		DateTime today = DateTime.UtcNow.Date;
		int end = (int)new DateTimeOffset(today.AddDays(((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7), TimeSpan.Zero).ToUnixTimeSeconds() - minTz * 3600;
		while (end <= Now()) end += 7 * 86400;
		// A week ended early by EndWeek keeps its bucket; the rest of that week goes to a fresh one.
		string id = "w" + end + "b" + pair;
		Bucket b;
		for (int n = 1; Buckets.TryGetValue(id, out b) && b.EndTime <= Now(); n++) id = "w" + end + "b" + pair + "n" + n;
		if (b == null)
		{
			Buckets[id] = b = new Bucket { Id = id, EndTime = end };
			foreach (JToken o in Config.LeaderboardPlayers)
			{
				b.Scores[Str(o["id"])] = (double?)o["score"] ?? 0;
				b.Metadata[Str(o["id"])] = new JObject
				{
					["name"] = o["name"], ["partnerID"] = o["partnerID"],
					["character"] = new JObject { ["coupleFormat"] = true, ["proIsMale"] = true }, ["misc"] = new JArray()
				};
			}
		}
		return b;
	}

	// The end-of-week setting: every running week ends now, as Monday's reset would end it, so the
	// players' next visit harvests it.
	public void EndWeek()
	{
		int now = Now();
		foreach (Bucket b in Buckets.Values.Where(b => b.EndTime > now)) b.EndTime = now - 1;
		foreach (Profile p in Profiles.Values)
			foreach (JToken x in (JArray)p.Info["pendingBuckets2"])
				if (Buckets.TryGetValue(Str(x["v2id"]) ?? "", out Bucket b)) x["endTime"] = b.EndTime;
	}

	JObject LbParams() => new JObject
	{
		["liveShow"] = new JObject { ["availableFrom"] = 48, ["timer"] = Cost("showTimer"), ["cost"] = Cost("showCost") },
		["schedule"] = new JObject { ["relativeTo"] = "week", ["duration"] = 7 * 86400, ["global"] = false, ["validFrom"] = "" }
	};

	static List<string> Ranking(Bucket b) => b.Scores.OrderByDescending(s => s.Value).Select(s => s.Key).ToList();

	JObject BucketJson(Bucket b, Profile p) => new JObject
	{
		["success"] = true, ["bucketList2"] = p.Info["pendingBuckets2"].DeepClone(), ["endTimestamp"] = b.EndTime, ["haveBucketData"] = true,
		["lbParams"] = LbParams(), ["ghost"] = new JArray(),
		["data"] = new JArray(Ranking(b).Select(id => new JObject
		{
			["id"] = id, ["score"] = b.Scores[id], ["metadata"] = Merge((JObject)b.Metadata[id].DeepClone(), new JObject { ["harvested"] = b.Harvested.Contains(id) })
		}))
	};

	// The league with the player's tier: the current one, or the one the player had in the given week's bucket.
	Reply League(Profile p, Bucket b = null) => Ok(new JObject { ["data"] = Merge((JObject)Config.League.DeepClone(), new JObject
	{
		["playerInfo"] = new JObject { ["tierId"] = b != null && b.Tiers.TryGetValue(p.ProfileId, out int tier) ? tier : p.Int("leagueTierId") }
	}) });

	void AddLeaderboardRoutes()
	{
		Add("POST", "/weeklyleaderboards", true, r =>
		{
			Profile p = r.Me;
			Bucket b = CurrentBucket(p);
			b.Scores[p.ProfileId] = b.Scores.GetValueOrDefault(p.ProfileId) + ((double?)r.J("addedScore") ?? 0);
			JObject meta = r.J("metadata") as JObject ?? new JObject();
			meta["initialFame"] = b.Metadata.GetValueOrDefault(p.ProfileId)?["initialFame"] ?? p.Fans;
			meta["misc"] = new JArray(new JObject { ["id"] = "fame", ["quantity"] = r.I("fame") });
			b.Metadata[p.ProfileId] = meta;
			b.Tiers[p.ProfileId] = p.Int("leagueTierId");
			var pending = (JArray)p.Info["pendingBuckets2"];
			if (!pending.Any(x => Str(x["v2id"]) == b.Id)) pending.Add(new JObject { ["pendingBucket"] = b.Id, ["endTime"] = b.EndTime, ["v2id"] = b.Id });
			return Reply.Of(BucketJson(b, p));
		});
		Add("GET", "/weeklyleaderboards/v2/{id}", true, r => Buckets.TryGetValue(r["id"], out Bucket b) ? Reply.Of(BucketJson(b, r.Me)) : Fail(200, "no such bucket"));
		Add("PUT", "/weeklyleaderboards/type", true, r =>
		{
			r.Me.Info["lbType"] = r.S("lbType") ?? "";
			return Ok(new JObject { ["currentParams"] = LbParams(), ["nextParams"] = LbParams() });
		});
		Add("GET", "/weeklyleaderboards/league", true, r => League(r.Me));
		Add("GET", "/weeklyleaderboards/league/{b}", true, r => League(r.Me, Buckets.GetValueOrDefault(r["b"])));
		// Harvest of an ended bucket: the position's league rewards, and the next tier on tierUp.
		Add("POST", "/weeklyleaderboards/{b}/harvest", true, r =>
		{
			Profile p = r.Me;
			if (!Buckets.TryGetValue(r["b"], out Bucket b) || !b.Scores.ContainsKey(p.ProfileId) || b.EndTime > Now() || !b.Harvested.Add(p.ProfileId))
				return Fail(200, "nothing to harvest");
			foreach (JToken x in ((JArray)p.Info["pendingBuckets2"]).Where(x => Str(x["v2id"]) == b.Id || Str(x["pendingBucket"]) == b.Id).ToList()) x.Remove();
			int position = Ranking(b).IndexOf(p.ProfileId), gems = 0;
			var tiers = (Config.League["tiers"] as JArray ?? new JArray()).OfType<JObject>().ToList();
			int tier = tiers.FindIndex(t => (int?)t["id"] == p.Int("leagueTierId"));
			var given = new JArray();
			if (tier >= 0 && tiers[tier]["positions"] is JArray positions && position < positions.Count)
			{
				foreach (JToken i in positions[position]["rewards"] as JArray ?? new JArray())
				{
					if (TypeName(i["type"]) == "Currency" && Str(i["id"]) != "Energy") gems += (int?)i["quantity"] ?? 1;
					given.Add(Grant(p, i));
				}
				if ((bool?)positions[position]["tierUp"] == true && tier + 1 < tiers.Count) p.Info["leagueTierId"] = tiers[tier + 1]["id"];
			}
			return Ok(new JObject
			{
				["leaderboardData"] = BucketJson(b, p), ["rewardsData"] = Merge(Rewards(given), new JObject { ["energyReward"] = 0, ["hardCurrencyReward"] = gems }),
				["gachaData"] = new JObject { ["rewards"] = Rewards(new JArray()), ["needsProfileUpdate"] = false }
			});
		});
	}
}
