/*
 * Turns game moments such as purchases, screen visits, show results, video ads and social links
 * into dictionaries keyed by "kind" and forwards them to BratazoEngine. It also controls which
 * engine popups may appear by calling setAllowedPriority. Priority changes come from explicit
 * block and unblock calls, from per-scene tables on kms during transitions, and from
 * BlockIfHidden. BlockIfHidden caches the previous priority in hideBlockedCached so that
 * UnblockIfHidden can restore it. The two must be paired: the first records every enabled
 * GraphicRaycaster in tempHidden and disables it, and the second re-enables and clears them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace SeldeVik {
/// <summary>
/// Static bridge from game code to the charity service. Most members build one event dictionary and
/// pass it to SendBratazoEvent.
/// </summary>
public static class BratazoHelper {
	/// <summary>
	/// Manager component that holds the per-scene priority tables and downloads the cause logo; it
	/// must be assigned before TransitionIn, TransitionOut, TransitionOutComplete,
	/// CacheCurrentCauseLogo or GetCurrentCauseLogo run, since they dereference it directly.
	/// </summary>
	public static BratazoManagerScript kms;

	/// <summary>
	/// True while BlockIfHidden has raised the allowed priority; it stops a second call from
	/// caching the already-raised value.
	/// </summary>
	private static bool hideBlocked = false;
	/// <summary>
	/// Priority in effect before BlockIfHidden raised it, restored by UnblockIfHidden.
	/// </summary>
	private static int hideBlockedCached = 0;
    /// <summary>
    /// Raycasters that BlockIfHidden disabled; the list is created on first use and emptied by
    /// UnblockIfHidden.
    /// </summary>
    private static List<UnityEngine.UI.GraphicRaycaster> tempHidden = null;

	/// <summary>
	/// Compared against in CacheCurrentCauseLogo so that the same image URL is not downloaded
	/// again.
	/// </summary>
	public static string currentCauseLogoURL;
	private static Texture2D currentCauseLogo;

	/// <summary>
	/// Wraps the dictionary in a BratazoEvent and sends it with a null callback; the event is
	/// dropped without error when there is no engine instance or its mode is "disabled", so callers
	/// never need to check.
	/// </summary>
	public static void SendBratazoEvent(Dictionary<string, object> evt) {
		var kevt = new BratazoEvent();
		kevt.dict = evt;
		if (BratazoEngine.instance != null) {
			if (!(BratazoEngine.instance.bratazoMode == "disabled")) {
				BratazoEngine.instance.sendEvent (kevt, null);
			}
		}
	}

	/// <summary>
	/// Hashes the secret with SHA-1 over its ASCII bytes and renders the 20-byte digest as 40
	/// lowercase hex characters, because x2 pads each byte (0x0a becomes "0a"). For a merge it
	/// first reports the old and new ids, then stores the user settings, and only inside that
	/// request's callback registers the hashed secret as an OAuth identity for id.
	/// </summary>
	public static void SetEVMERAPlayerSettings(string secret, string id, string profile, int lastLogin, int creationTime, string oldId = null, bool isMerge = false) {
		System.Security.Cryptography.SHA1CryptoServiceProvider sha1provider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
		byte[] outputBytes = sha1provider.ComputeHash(System.Text.Encoding.ASCII.GetBytes(secret));
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		foreach (byte myByte in outputBytes) {
			string bString = myByte.ToString("x2");
			stringBuilder.Append(bString);
		}
		string hashedSecret = stringBuilder.ToString();

		if (isMerge) {
			var data = new Dictionary<string, object>();
			data.Add("kind", "mergedOrReplacedAccount");
			data.Add("newId", id);
			data.Add("oldId", oldId);
			SendBratazoEvent (data);
		}

		// PlayerName is added only when the preference exists, since GetString otherwise returns
		// the supplied null default.
		string PlayerNameString = PlayerPrefs.GetString("PlayerName", null);

		var instance = BratazoEngine.instance;
		var dict = new Dictionary<string, object>();
		dict.Add("DDNA_ID", DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID);
		dict.Add("purchase_count", BratazoEngine.instance.embeddingScript.gameObject.GetComponent<BratazoManagerScript>().GetIAPCount());
		dict.Add("version", Application.version);
		dict.Add("platform", "google");


		if (PlayerNameString != null) {
			dict.Add("PlayerName", PlayerNameString);
		}
		if (id != null) {
			dict.Add("playerId", id);
		}
		// A creationTime of 0 is treated as unknown and the key is left out.
		if (creationTime != 0) {
			dict.Add ("creationTime", creationTime);
		}

		// The OAuth link is nested in the settings callback so that it runs after the settings
		// request returns; both callbacks return null.
		instance.dm.SetUserSettings (instance.userManager.getUserStatus().userId, instance.BratazoAppId, dict, (KarmaDataResult<UserSettings> arg) => {
			BratazoEngine.instance.userManager.addOauthIdentity (id, "galvodor", "galvodor", hashedSecret, null, (KarmaDataResult<User> arg2) => {
				return null;
			});
			return null;
		});
	}
	
	/// <summary>
	/// Adds kind to the caller's own dictionary, and Dictionary.Add throws if a kind key is already
	/// present, so pass a fresh dictionary each time.
	/// </summary>
	public static void PurchaseExclusive(Dictionary<string, object> analytics) {
		analytics.Add("kind", "purchaseExclusive");
		SendBratazoEvent (analytics);
	}
	
	public static void VisitScreen(string sceneName, string source) {
		// Looks up the manager component on every call instead of using the static kms field, then
		// attaches currency balance, lifetime value and purchase count to the event.
		var kms = BratazoEngine.instance.embeddingScript.gameObject.GetComponent<BratazoManagerScript>();
		var gemBalance = kms.GetPlayerHardCurrency ();
		var ltv = kms.GetPlayerLTV ();
		var iapcount = kms.GetIAPCount ();
		var data = new Dictionary<string, object>();
		data.Add("kind", "visitScreen");
		data.Add("screenName", sceneName);
		data.Add("source", source);
		data.Add("gemBalance", gemBalance);
		data.Add("ltv", ltv);
		data.Add("iapcount", iapcount);
		SendBratazoEvent (data);
	}

	/// <summary>
	/// Disables every enabled GraphicRaycaster in the scene and remembers each one in tempHidden,
	/// so UI under an overlay stops receiving input. Priority is raised to 100 only when no popup
	/// is showing and it is not already raised, so two calls in a row still cache the original
	/// priority rather than 100.
	/// </summary>
	public static void BlockIfHidden() {

        var allGR = (GameObject.FindObjectsOfType(typeof(UnityEngine.UI.GraphicRaycaster)) as UnityEngine.UI.GraphicRaycaster[]);
        if (tempHidden == null) {
            tempHidden = new List<UnityEngine.UI.GraphicRaycaster>();
        }
        foreach (var GR in allGR) {
            Debug.Log("Found raycaster on: " + GR.gameObject.name);
            if (GR.enabled) {
                tempHidden.Add(GR);
                GR.enabled = false;
            }
        }

        if (!BratazoManagerScript.IsShowingPopup() && !hideBlocked) {
            hideBlockedCached = BratazoEngine.instance.getAllowedPriority();
            BratazoEngine.instance.setAllowedPriority(100);
            hideBlocked = true;
        }
        // The engine's own raycaster is disabled here explicitly and re-enabled explicitly in
        // UnblockIfHidden.
        BratazoEngine.instance.embeddingScript.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
    }
    
    /// <summary>
    /// Restores the cached priority only if BlockIfHidden raised it, then re-enables each stored
    /// raycaster and clears the list so that a later block starts fresh.
    /// </summary>
    public static void UnblockIfHidden() {
        if (hideBlocked) {
            BratazoEngine.instance.setAllowedPriority(hideBlockedCached);
            hideBlocked = false;
        }

        tempHidden.ForEach((gr) => { gr.enabled = true; });
        tempHidden.Clear();

        BratazoEngine.instance.embeddingScript.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
    }

	/// <summary>
	/// Takes the first support record for this game, resolves its cause and image name to a URL,
	/// and starts a download coroutine on kms only when that URL differs from currentCauseLogoURL.
	/// If no support or no cause is found, the method ends without any change.
	/// </summary>
	public static void CacheCurrentCauseLogo() {
		var queryParams = new Dictionary<string, object> {
			{ "gameId", BratazoEngine.instance.embeddingScript.gameObject.GetComponent<BratazoUIScript>().BratazoAppId}
		};
		var supports = BratazoEngine.instance.database.userEng.getSupports (queryParams);
		if (supports.Count > 0) {
			var causeId = supports[0]["causeId"].ToString();
			var cause = BratazoEngine.instance.database.causeEng.getCause(causeId);
			if (cause != null) {
				var name = cause["image"].ToString();
				if (name != null) {
					var url = BratazoEngine.instance.database.getImage (name);
					if (url != currentCauseLogoURL) {
						kms.StartCoroutine (kms.CacheCurrentCauseLogo (url));
					}
				}
			}
		}

	}

	/// <summary>
	/// Reads the texture from kms rather than from the currentCauseLogo field.
	/// </summary>
	public static Texture2D GetCurrentCauseLogo() {
		return kms.causeLogo;
	}

	public static void ShopOpened(string source) {
		var data = new Dictionary<string, object>();
		data.Add("kind", "shopOpened");
		data.Add("source", source);
		SendBratazoEvent (data);
	}
	
	public static void BringToFront() {
		var data = new Dictionary<string, object>();
		data.Add("kind", "appActivated");
		data.Add ("trigger", "resumed");
		SendBratazoEvent (data);
	}
	
	/// <summary>
	/// Each link type registers an OAuth identity with a different argument layout: Facebook passes
	/// the player id in the fourth slot, GameKit and Google in the first, and Google also in the
	/// third. Any other link type does nothing and sends no event.
	/// </summary>
	public static void ConnectedToSocialMedia(LinkType type, PlayerProfile.SocialPostData data) {
		switch (type) {
		case LinkType.Facebook:
			BratazoEngine.instance.userManager.addOauthIdentity(null, "facebook", null, data.GetPlayerId(), null, null);
			var dict = new Dictionary<string, object>();
			dict.Add("kind", "connectedFacebook");
			SendBratazoEvent (dict);
			break;
		case LinkType.GameKit:
			BratazoEngine.instance.userManager.addOauthIdentity(data.GetPlayerId(), "apple", null, null, null, null);
			dict = new Dictionary<string, object>();
			dict.Add("kind", "connectedGameKit");
			SendBratazoEvent (dict);
			break;
		case LinkType.Google:
			BratazoEngine.instance.userManager.addOauthIdentity(data.GetPlayerId(), "google", data.GetPlayerId(), null, null, null);
			dict = new Dictionary<string, object>();
			dict.Add("kind", "connectedGoogle");
			SendBratazoEvent (dict);
			break;
		}
	}
	
	public static void ShareClicked(string reference) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "shareClicked");
		dict.Add ("reference", reference);
		SendBratazoEvent (dict);
	}

	/// <summary>
	/// Under Conditional, calls are removed, arguments included, unless BRATAZO_DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("BRATAZO_DEBUG")]
	public static void SendDDNAData(string eventName, Dictionary<string, object> evt) {
		// Because the method is conditional, these Adds change the caller's dictionary only in
		// BRATAZO_DEBUG builds.
		evt.Add("eventName", eventName);
		evt.Add("ddnaID", DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID);
		var jsonData = SeldeVik.MiniJSON.Json.Serialize (evt);
	}
	
	/// <summary>
	/// Sets the allowed priority to 0, the opposite extreme from BlockBratazo's 255; this also
	/// overrides a value cached by BlockIfHidden, which UnblockIfHidden may later restore.
	/// </summary>
	public static void UnblockBratazo() {
		Debug.Log ("Unblocking Bratazo...");
		BratazoEngine.instance.setAllowedPriority(0);
	}

	public static void PurchasePro(ProDancers.ProDancer m_proDancer, int m_cost, int hardCurrency) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "proPurchase");
		dict.Add("id", m_proDancer.m_id);
		dict.Add("invId", m_proDancer.m_inventoryId);
		dict.Add("name", m_proDancer.m_name);
		dict.Add("gems_out", m_cost);
		dict.Add("gem_balance", hardCurrency);
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// Sets 255, above the 100 used by BlockIfHidden.
	/// </summary>
	public static void BlockBratazo() {
		Debug.Log ("Blocking Bratazo...");
		BratazoEngine.instance.setAllowedPriority (255);
	}
	
	public static void LevelUp(int newLevel) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "levelUp");
		dict.Add("newLevel", newLevel);
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// currency defaults to gems and payload to an empty string, so both keys are always present.
	/// </summary>
	public static void PurchaseSoft(string id, string name, int quantity, int hardCurrencyCost, string currency = "gems", string payload = "") {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "shopPurchaseNonMonetary");
		dict.Add("itemId", id);
		dict.Add("itemName", name);
		dict.Add("quantity", quantity);
		dict.Add("priceAmount", hardCurrencyCost);
		dict.Add("priceCurrency", currency);
		dict.Add("payload", payload);
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// priceAmount is the decimal localizedPrice as passed, and its currency comes from
	/// isoCurrencyCode.
	/// </summary>
	public static void PurchaseMonetary(UnityEngine.Purchasing.PurchaseEventArgs args, string receiptPayload, string purchaseId, string transactionId, string purchasePayload, string platform,
	                                    string isoCurrencyCode, string localizedDescription, decimal localizedPrice, string localizedPriceString, string localizedTitle) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "shopPurchaseMonetaryEVMERA");
		dict.Add ("platform", platform);
		dict.Add("receipt", receiptPayload);
		dict.Add("purchaseId", purchaseId);
		dict.Add("transactionId", transactionId);
		dict.Add("purchasePayload", purchasePayload);
		dict.Add("priceCurrency", isoCurrencyCode);
		dict.Add("priceAmount", localizedPrice);
		dict.Add ("localizedDescription", localizedDescription);
		dict.Add ("localizedPriceString", localizedPriceString);
		dict.Add ("localizedTitle", localizedTitle);
		SendBratazoEvent (dict);
	}

	
	public static void BratazoSettings() {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "bratazoSettings");
		SendBratazoEvent (dict);
	}
	
	public static void GameStarted() {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "gameStarted");
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// reason is fixed to rewarded for both the start event and the finish event.
	/// </summary>
	public static void VideoStarted(string source, string caller = "unknown") {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "videoStarted");
		dict.Add("source", source);
		dict.Add ("caller", caller);
		dict.Add("reason", "rewarded");
		SendBratazoEvent (dict);
	}
	
	public static void VideoFinished(string status) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "videoFinished");
		dict.Add ("status", status);
		dict.Add("reason", "rewarded");
		SendBratazoEvent (dict);
	}
	
	public static void FtueFinished() {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "ftueEnd");
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// Sends stars and partner details; the score summary string is sent only by the rehearsal and
	/// live-show events.
	/// </summary>
	public static void TrainingFinished(CoreLoopScoreData scoreData, ProDancers.ProDancer partner) {
		var ccas = scoreData.ToAnalyticsValue ();
		var dict = new Dictionary<string, object> {
			{ "kind", "trainingFinished" },
			{ "stars", scoreData.m_totalStarsAwarded },
			{ "partner_id", partner.m_id },
			{ "partner_invId", partner.m_inventoryId },
			{ "partner_name", partner.m_name}
		};
		SendBratazoEvent (dict);
	}
	
	public static void RehearsalFinished(CoreLoopScoreData scoreData, ProDancers.ProDancer partner) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "rehearsalFinished");
		dict.Add("stars", scoreData.m_totalStarsAwarded);
		dict.Add("newFans", scoreData.m_fanAddedFromDressRehearsal);
		dict.Add("scoreData", scoreData.ToAnalyticsValue().ToString());
		dict.Add("partner_id", partner.m_id);
		dict.Add("partner_invId", partner.m_inventoryId);
		dict.Add("partner_name", partner.m_name);
		SendBratazoEvent (dict);
	}
	
	/// <summary>
	/// Reads indexes 0 to 3 of both judge arrays, so each must hold at least four entries or an
	/// IndexOutOfRangeException is thrown before anything is sent.
	/// </summary>
	public static void LiveShowFinished(CoreLoopScoreData scoreData, SundayShowScoreData sundayData, long oldFans, long newFans, ProDancers.ProDancer partner) {
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "liveShowFinished");
		dict.Add("stars", scoreData.m_totalStarsAwarded);
		dict.Add("oldFans", oldFans);
		dict.Add("newFans", newFans);
		dict.Add("judge_happiness_0", scoreData.m_judgeHappiness [0]);
		dict.Add("judge_happiness_1", scoreData.m_judgeHappiness [1]);
		dict.Add("judge_happiness_2", scoreData.m_judgeHappiness [2]);
		dict.Add("judge_happiness_3", scoreData.m_judgeHappiness [3]);
		dict.Add("judge_score_0", sundayData.m_judgeScores [0]);
		dict.Add("judge_score_1", sundayData.m_judgeScores [1]);
		dict.Add("judge_score_2", sundayData.m_judgeScores [2]);
		dict.Add("judge_score_3", sundayData.m_judgeScores [3]);
		dict.Add("scoreData", scoreData.ToAnalyticsValue().ToString());
		dict.Add("partner_id", partner.m_id);
		dict.Add("partner_invId", partner.m_inventoryId);
		dict.Add("partner_name", partner.m_name);
		SendBratazoEvent (dict);
	}

	/// <summary>
	/// Applies the scene's entry priority from kms when one is configured; scenes without an entry
	/// leave the priority unchanged. Entering WardrobeScene also refreshes the cause logo.
	/// </summary>
	public static void TransitionIn (string Scene) {
        
        if (kms.transitionInPriorities.ContainsKey(Scene)) {
            BratazoEngine.instance.setAllowedPriority(kms.transitionInPriorities[Scene]);
        }

		if (Scene == "WardrobeScene") {
			CacheCurrentCauseLogo ();
		}
	}
	
	/// <summary>
	/// TransitionOut and TransitionOutComplete both read transitionOutPriorities, so they apply the
	/// same value at the start and at the end of leaving a scene.
	/// </summary>
	public static void TransitionOut (string Scene) {

		if (kms.transitionOutPriorities.ContainsKey(Scene)) {
			BratazoEngine.instance.setAllowedPriority(kms.transitionOutPriorities[Scene]);
		}
	}

	public static void TransitionOutComplete (string Scene) {
		
		if (kms.transitionOutPriorities.ContainsKey(Scene)) {
			BratazoEngine.instance.setAllowedPriority(kms.transitionOutPriorities[Scene]);
		}
	}

	/// <summary>
	/// The profile object itself is placed in the event.
	/// </summary>
	public static void StartingDance(PlayerProfile playerProfile) {
		var dpjson = JsonUtility.ToJson (playerProfile);
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "startingDance");
		dict.Add("player", playerProfile);
		SendBratazoEvent (dict);
	}

	/// <summary>
	/// Sends the profile both as an object and as its JsonUtility serialization.
	/// </summary>
	public static void StartingRehearsal(PlayerProfile playerProfile) {
		var ppjson = JsonUtility.ToJson (playerProfile);
		var dict = new Dictionary<string, object>();
		dict.Add("kind", "startingRehearsal");
		dict.Add("player", playerProfile);
		dict.Add ("ppjson", ppjson);
		SendBratazoEvent (dict);
	}
}
}
