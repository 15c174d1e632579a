using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using SeldeVik;
using Newtonsoft.Json;
#if UNITY_IOS || UNITY_TVOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;
using BRIBERO;
using BRIBERO.AssetBundles;
using MiniJSON;
using Zenject;

public class PlayerProfile : MonoBehaviour
{
	[Serializable]
	public abstract class SocialPostData
	{
		/// <summary>
		/// '<see cref="last_id"/>' should be the current profile ID unless a previous profile is part of the migration.
		/// </summary>
		public SocialPostData(string lastId)
		{
			last_id = lastId;
		}

		public InitStatus currentStatus;
		public string last_id;

		public enum InitStatus
		{
			Busy,
			Ready,
			Failed,
		}

		public abstract string GetPlayerId();
	}

	[Serializable]
	public class GameKitPostData : SocialPostData
	{
		public GameKitPostData(string lastId) : base(lastId)
		{
			currentStatus = InitStatus.Ready;
		}
	    public override string GetPlayerId() { return player; }

		public string player;
		public string publicKeyUrl;
		public string signature;
		public string salt;
		public string timestamp;
	}

	[Serializable]
	public class GooglePlayPostData : SocialPostData
	{
		public GooglePlayPostData(string lastId) : base(lastId)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.GetIdToken(this.Init);
		}

		private void Init(string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				id_token = id;
				currentStatus = InitStatus.Ready;
			}
			else
			{
				currentStatus = InitStatus.Failed;
			}
		}

		public override string GetPlayerId() { return id_token; }

		public string id_token;
	}

	[Serializable]
	public class FacebookPostData : SocialPostData
	{
		public FacebookPostData(string lastId) : base(lastId)
		{
			access_token = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
			currentStatus = InitStatus.Ready;
		}

		public override string GetPlayerId() { return access_token; }

		public string access_token;
	}

	[Serializable]
	public class AnalyticsResponse
	{
		public bool success;
		public AnalyticsData data;
	}

	[Serializable]
	public class QualityReport
	{
		public string deviceModel = "new";
		public int currentQuality;
		public int currentClothQuality;
		public int currentTargetFramerate;

		public QualityReport(string deviceModelInput, int currentQualityInput, int ClothQuality, int targetFramerate)
		{
			deviceModel = deviceModelInput;
			currentQuality = currentQualityInput;
			currentClothQuality = ClothQuality;
			currentTargetFramerate = targetFramerate;
		}
	}
	
	[Serializable]
	public class AnalyticsData
	{
		public int sessionCount;
		public int sessionEndTime;
		public int totalPlayedTime;
		public int consecutiveDatePlayed;
		public int setUserTypeToRTime;
		public int UserType;
		public int sessionCountSinceReturn;
		public int sessionTodayCount;
		public int TodayStartTime;
		public int APIsPurchasedCount;
		public int totalGoldSpend;
		public int totalGoldBought;
		//Balance
		public float liftTimeSpendInDollor;		
		
		//Fame
		public int levelUpTime;
		public int DilemmaLastTime;
		public int DilemmaStartTime;
		public int totalFanThisWeek;
		public int totalFanFromDressRehearsals;
		public int totalFanFromLiveShow;
		public int totalFanFromDilemmas;		
		
		//Energy
		public int energyLessThanTenTime;
		public int lastTimeEnergyFull;
		public int lastTimePlayedMatch3;
		public int lastTimeMeetProdancer;
		public int isReportEnergyStart;				
		
		//Gacha
		public int timeSinceLastRecieveGacha;
	    public int timeSinceGachaReady;
		public int isReportGachaStart;

		//Wardrobe
		public float dressDecisionTime;
		public int numWardrobeVisits;
	}
	
	[Serializable]
	public class FtuePostData
	{
		public string ftue = "Unknown";

		public FtuePostData(string ftueState)
		{
			ftue = ftueState;
		}
	}
	
	[Serializable]
	public class PlayerNamePostData
	{
		public string playerName;

		public PlayerNamePostData(string playerNameInput)
		{
			playerName = playerNameInput;
		}
	}

	[Serializable]
	public class ShowDonePostData
	{
		public int date;

		public ShowDonePostData()
		{
			date = BRIBERO.Utilities.GetWeekYearCombinedFormatNow();
		}

		public ShowDonePostData(int week, int year)
		{
			date = BRIBERO.Utilities.GetWeekYearCombinedFormat(week, year);
		}
	}

	[Serializable]
	public class FilterInfo
	{
		public string sku;
		public int version;

		public FilterInfo(string skuString, int versionNumber)
		{
			sku = skuString;
			version = versionNumber;
		}
	}

	[Serializable]
	public class LoginData
	{
		public LoginData(FilterInfo fi, string d, string store, string adId)
		{
			filterInfo = fi;
			device = d;
			appstore = store;
			leaderboards = 1;
			timezone = GalvodorTime.GetUTCOffsetHours();
			setTimezone = true;
			advertisingId = adId;
		}

		public FilterInfo filterInfo;
		public string appstore;
		public string device;
		public int leaderboards;
		public int timezone;
		public bool setTimezone;
		public string advertisingId;
	}

	[Serializable]
	public class GetTokenData
	{
		public GetTokenData(string store, string adId)
		{
			appstore = store;
			advertisingId = adId;
		}

		public string appstore;
		public string advertisingId;
	}

	[Serializable]
	public class CombiResponse
	{
		public string url;
		public string cacheControl;
		public string content;
	}

	[Serializable]
	public class CombiResponseBlob
	{
		public bool success;
		public List<CombiResponse> responses;
	}

	[Serializable]
	public class TimezonePostData
	{
		public int timezone;
		
		public TimezonePostData()
		{
			timezone = GalvodorTime.GetUTCOffsetHours();
		}
	}

	[Serializable]
	public class EnergyPostData
	{
		public float energy;

		public EnergyPostData(float addedEnergy)
		{
			energy = addedEnergy;
		}
	}

	[Serializable]
	public class StarsPostData
	{
		public int stars;

		public StarsPostData(int newStars)
		{
			stars = newStars;
		}
	}

	[Serializable]
	public class FansPostData
	{
		public long fans;
		public string reason = string.Empty;

		public FansPostData(long newFans, string newReason)
		{
			fans = newFans;
			reason = newReason;
		}
	}

	[Serializable]
	public class Segments
	{
		public string country;
		public string catalogue;
	}

	[Serializable]
	public class SegmentsResponse
	{
		public bool success;
		public Segments segments;
	}

	[Serializable]
	public class DefaultSuccessBlob
	{
		public bool success;
	}

	[Serializable]
	public class DeleteStatusBlob
	{
		public bool success;
		public string state;
		public string cancellationDeadline;
	}

	[Serializable]
	public class TokenBlob
	{
		public bool success;
		public string token;
	}

	[Serializable]
	public class TriggeredOffer
	{
		public string TriggerId;
		public int TriggerTime;
	}

	[Serializable]
	public class DanceShopData
	{
		public bool OpenedShop = false;
		public bool NotifiedAboutAllFameDancesUnlocked = false;
		public string DancesViewedInShop = string.Empty;
	}

	[Serializable]
	public class KVData
	{
		public List<TriggeredOffer> TriggeredOffers = new List<TriggeredOffer>();
		public List<TriggeredOffer> SubsequentTriggers = new List<TriggeredOffer>();
		public string InvRewardNotifications = string.Empty;
		public string VersionsWhereReceivedDiamonds = string.Empty;
		public bool CharlestonNotificationUpgradeHandled;
		public int TOSAcceptedVersion = -1;
		public DanceShopData DanceShopData = new DanceShopData();

		public string ProDancerID;
		public bool ProDancerSwapIsFree;
		public int LastMidweekTimeStamp;
		public bool GenderSet;
		public int LastProDilemma = -1;

		public string Message;
		public string DailyReward;

		public int VIPPurchased;
		public int VIPExpiryTime;
	}

	[Serializable]
	public class ProfileInfo
	{
		public string owner;
		public string profile;
		public string playerName;
		public int hardcurrency;
		public CoupleCharacterDataGalvodorApi character;
		public float energy;
		public int energyRateTariff = -1;
		public int energyMaxTariff = -1;
		public int energyTime;
		public int gachaTime;
		public Match3Objectives.ObjectivesSaveData objectives = new Match3Objectives.ObjectivesSaveData();
		public AnalyticsData analytics = new AnalyticsData();
		public Segments segments = new Segments();
		public double fans;
		public string ftue;
		public int stars;
		public int lastShowTime;
		public int creationTime;
		public int timezone;
		public KVData kv = new KVData();
		public List<PendingBucket> pendingBuckets2;
		public int leagueTierId;
		public bool dev;

		public string lbType;

		public string sku;
		public int version;
	}

	[Serializable]
	public class ProfileBlob
	{
		public bool success;
		public ProfileInfo profile;
	}

	[Serializable]
	public class FameUpdateBlob
	{
		public bool success;
		public ProfileInfo profile;
		public List<RewardItem> failedRewards;
	}

	[Serializable]
	public class RegisterBlob
	{
		public bool success;
		public string id;
		public string profile;
		public string secret;
		public int lastLogin;
	}

	[Serializable]
	public class LeaderboardStatsBlob
	{
		public bool success;
		public LeaderboardStatsInventory data = new LeaderboardStatsInventory();
	}
	
	[Serializable]
	public class LeaderboardStatsInventory
	{
		public int creationTime;
		public bool dev;
		public List<FavouriteItems> favouriteItems;
		public List<MoveCards> moveCards;
		public Sessions sessions;
		public Sessions maxFansFrom;
	}
	
	[Serializable]
	public class FavouriteItems
	{
		public string id;
		public int uses;
	}
	
	[Serializable]
	public class MoveCards
	{
		public string id;
		public int quantity;
	}
	
	[Serializable]
	public class Sessions
	{
		public int training;
		public int rehearsal;
		public int show;
	}

	[Serializable]
	public class RegisterDailyRewardsBlob
	{
		public bool success;
		public int dailyChallengesEndTime;
		public string[] dailyChallengesInfo;
		public string stateMessage;
	}

	[Serializable]
	public class LifetimeRewardBlob
	{
		public bool success;
		public string[] lifetimeChallengesInfo;
		public string stateMessage;
	}

	[Serializable]
	public class DailyRewardBlob
	{
		public bool success;
		public int dailyChallengesEndTime;
		public string[] dailyChallengesInfo;
		public string stateMessage;
	}

	[Serializable]
	public class PendingBucket
	{
		public string pendingBucket;
		public int endTime;
		public string v2id;
	}

	public class PreAddFansState
	{
		public int   hardCurrency;
		public float energy;
		public long  fans;
	}

	private static PlayerProfile s_instance;

	public SyncBlock m_syncBlock = new SyncBlock();

	public delegate void Action<T1, T2, T3, T4, T5, T6>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6);
	public event Action<string, long, int, string, double, int> OnCloudDecisionIsRequired;

	public static event Action OnProfileSynced;

	[Inject] GalvodorApiAdapter m_galvodorApiAdapter;
	[Inject] GalvodorApiGeneral m_galvodorApiGeneral;
	[Inject] GalvodorApiLeaderboard m_galvodorApiLeaderboard;
	[Inject] AnalyticsHelper m_analyticsHelper;
	[Inject] GameStateVariables m_gameStateVariables;
	[Inject] PlayerInventory m_playerInventory;
	[Inject] Match3Objectives m_match3Objectives;
	[Inject] PurchasableItemData m_purchasableItemData;

    private CharacterData m_femaleCharacterData;
	private CharacterData m_maleCharacterData;
	private float m_energy;
	private int m_energyTime;
	private int m_energyRateTariff;
	private int m_energyMaxTariff;
	private int m_lastGachaTime;
	private int m_pendingEnergyDrain;
	private bool m_AnalyticsActive;
	private bool m_AnalyticsPending;
	private bool m_fetchedAdvertisingId;
	
	private Dictionary<LinkType, string> ms_linkTypeExtensions = new Dictionary<LinkType, string>()
	{
		{ LinkType.GameKit, "gamekit" },
		{ LinkType.Google, "google" },
		{ LinkType.Facebook, "facebook" },
	};
	
	private string m_advertisingId = string.Empty;
	private string m_gdprToken = string.Empty;

	public PlayerProfile()
	{}

	public static PlayerProfile Instance { get { return s_instance; } }

	// Synchronous functions
	public bool Syncing { get { return m_syncBlock.Locked(); } }

	public bool SendingAnalytics
	{
		get;
		private set;
	}

	public string StoreGalvodorId
	{
		get;
		private set;
	}

	public string StoreName
	{
		get;
		private set;
	}

	public string Id
	{
		get;
		private set;
	}

	public string Profile
	{
		get;
		private set;
	}

	public string PlayerName
	{
		get;
		private set;
	}

	public string Secret
	{
		get;
		private set;
	}

	public int HardCurrency
	{
		get;
		private set;
	}

	public int PurchaseCount
	{
		get;
		set;
	}

	public long Fans
	{
		get;
		private set;
	}

	public FtueStoreState.FTUEState FtueState
	{
		get;
		private set;
	}

	public int LastLogin
	{
		get;
		private set;
	}

	public int LastAdvertSeen
	{
		get;
		private set;
	}

	public int Stars
	{
		get;
		private set;
	}

	public int CreationTime
	{
		get;
		private set;
	}

	public int Timezone
	{
		get;
		private set;
	}

	public List<PendingBucket> PendingBuckets
	{
		get;
		set;
	}

	public int LastShowTime
	{
		get;
		private set;
	}

	public bool ShowAvailable
	{
		get { return LastShowTime < GalvodorApiGeneral.GetServerTimestampNow() - m_galvodorApiGeneral.ServerInfo.showTimer; }
	}

	public int ShowCooldown
	{
		get
		{
			int delayedTimer = m_galvodorApiLeaderboard.LeaderboardInfo == null || m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.timer == 0
				? m_galvodorApiGeneral.ServerInfo.showTimer
				: m_galvodorApiLeaderboard.LeaderboardInfo.liveShow.timer;

			return Mathf.Max(0, LastShowTime + delayedTimer) - GalvodorApiGeneral.GetServerTimestampNow();
		}
	}

	public Match3Objectives.ObjectivesSaveData Objectives
	{
		get;
		private set;
	}

	public AnalyticsData AnalyticsInfo { get; set; }
	public Segments segmentsLocal { get; set; }
	public int GameVersion { get; private set; }

	public int DailyChallengesEndTime
	{
		get;
		private set;
	}

	public KVData KV { get; private set; }

	public bool Dev { get; private set; }

	public string LbType { get; private set; }
	
	public string DesignerRecommendsDress { get; set; }
	public int DesignerRecommendsBonus { get; set; }

	// Functions that require waiting on the network

	public float Energy
	{
		get
		{
			if(m_galvodorApiGeneral.ServerInfo == null)
			{
				return 0.0f;
			}

			float energyRechargeRate = EnergyRechargeRate();
			float maxEnergy = EnergyMax();

			if (m_energy >= maxEnergy)
			{
				return m_energy - m_pendingEnergyDrain;
			}
			
			return Mathf.Min((GalvodorApiGeneral.GetServerTimestampNow() - m_energyTime) * energyRechargeRate + m_energy - m_pendingEnergyDrain, maxEnergy - m_pendingEnergyDrain);
		}
	}
	
	public float EnergyRechargeRate()
	{
		if (m_galvodorApiGeneral == null || m_galvodorApiGeneral.ServerInfo == null)
		{
			return 0;
		}
		
		bool isTariffSet = m_energyRateTariff > -1;
		bool tariffsExist = m_galvodorApiGeneral.ServerInfo.energyData.energyPerSecondTariffs != null;
		bool tariffInRange = m_energyRateTariff >= 0 &&
		                     m_galvodorApiGeneral.ServerInfo.energyData.energyPerSecondTariffs != null &&
		                     m_energyRateTariff < m_galvodorApiGeneral.ServerInfo.energyData.energyPerSecondTariffs.Length;
		
		return isTariffSet && tariffsExist && tariffInRange
			? m_galvodorApiGeneral.ServerInfo.energyData.energyPerSecondTariffs[m_energyRateTariff]
				: m_galvodorApiGeneral.ServerInfo.energyData.energyPerSecond;
	}
	
	public int EnergyMax()
	{
		if (m_galvodorApiGeneral == null || m_galvodorApiGeneral.ServerInfo == null)
		{
			return 0;
		}
		
		bool isTariffSet = m_energyMaxTariff > -1;
		bool tariffsExist = m_galvodorApiGeneral.ServerInfo.energyData.maxEnergyTariffs != null;
		bool tariffInRange = m_energyMaxTariff >= 0 &&
		                     m_galvodorApiGeneral.ServerInfo.energyData.maxEnergyTariffs != null &&
		                     m_energyMaxTariff < m_galvodorApiGeneral.ServerInfo.energyData.maxEnergyTariffs.Length;
		
		return isTariffSet && tariffsExist && tariffInRange
			? m_galvodorApiGeneral.ServerInfo.energyData.maxEnergyTariffs[m_energyMaxTariff]
				: m_galvodorApiGeneral.ServerInfo.energyData.maxEnergy;
	}

	public string PartnerCharacterID
	{
		get
		{
			string currentPartnerID = KV.ProDancerID;

			if (string.IsNullOrEmpty(currentPartnerID))
			{
				currentPartnerID = "ALONZO";
			}

			return currentPartnerID;
		}
		set
		{
			if (KV.ProDancerID != value)
			{
				KV.ProDancerID = value;
				Dictionary<string, object> KVs = new Dictionary<string, object> { { "ProDancerID", value } };
				BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));
			}
		}
	}
	
	public bool ProDancerSwapIsFree
	{
		get { return true; }
		set
		{
			if (!KV.ProDancerSwapIsFree)
			{
				KV.ProDancerSwapIsFree = true;
				Dictionary<string, object> KVs = new Dictionary<string, object> { { "ProDancerSwapIsFree", true } };
				BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));
			}
		}
	}

	public int TOSAcceptedVersion
	{
		get { return KV.TOSAcceptedVersion; }
		set
		{
			if (KV.TOSAcceptedVersion != value)
			{
				KV.TOSAcceptedVersion = value;
				Dictionary<string, object> KVs = new Dictionary<string, object> { { "TOSAcceptedVersion", value } };
				BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));

				Tapdaq.AdManager.SetConsentGiven(true); // Tell Tapdaq the user has accepted the TOS
			}
		}
	}

	public string GDPRToken
	{
		get { return m_gdprToken; }
		private set { m_gdprToken = value; }
	}

	public GDPRDeletionStateType GDPRDeletionState { get; set; }
	public DateTime GDPRDeletionTime { get; set; }
	public int LastMidWeekEventTimeStamp
	{
		get { return KV.LastMidweekTimeStamp; }
		set
		{
			if (KV.LastMidweekTimeStamp != value)
			{
				KV.LastMidweekTimeStamp = value;
				Dictionary<string, object> KVs = new Dictionary<string, object> { { "LastMidweekTimeStamp", value } };
				BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));
			}
		}
	}

	private int FindTriggeredOffer(List<TriggeredOffer> offers, TriggeredOffer offer)
	{
		int FoundIndex = -1;

		for (int i = 0; i < offers.Count; ++i)
		{
			if (offers[i].TriggerId == offer.TriggerId)
			{
				FoundIndex = i;
				break;
			}
		}

		return FoundIndex;
	}

	public List<TriggeredOffer> GetTriggeredOffers()
	{
		return KV.TriggeredOffers;
	}

	public void AddTriggeredOffer(TriggeredOffer triggeredOffer)
	{
		int TriggerIndex = FindTriggeredOffer(KV.TriggeredOffers, triggeredOffer);

		if (TriggerIndex != -1)
		{
			return;	// Already added
		}

		KV.TriggeredOffers.Add(triggeredOffer);
		SaveTriggeredOffers();
	}

	public void RemoveTriggeredOffer(string triggerId)
	{
		TriggeredOffer TriggeredOffer = KV.TriggeredOffers.Find(x => x.TriggerId == triggerId);

		if (TriggeredOffer != null)
		{
			KV.TriggeredOffers.Remove(TriggeredOffer);
			SaveTriggeredOffers();
		}
	}

	private void SaveTriggeredOffers()
	{
		Dictionary<string, object> KVs = new Dictionary<string, object>
		{
			{ "TriggeredOffers", KV.TriggeredOffers },
		};

		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));
	}

	public List<TriggeredOffer> GetSubsequentOffers()
	{
		return KV.SubsequentTriggers;
	}

	public void AddSubsequentTrigger(TriggeredOffer subsequentTrigger)
	{
		int TriggerIndex = FindTriggeredOffer(KV.SubsequentTriggers, subsequentTrigger);

		if (TriggerIndex != -1)
		{
			return;	// Already added
		}

		KV.SubsequentTriggers.Add(subsequentTrigger);
		SaveSubsequentTriggersToServer();
	}

	public void RemoveSubsequentTrigger(string triggerId)
	{
		TriggeredOffer TriggeredOffer = KV.SubsequentTriggers.Find(x => x.TriggerId == triggerId);

		if (TriggeredOffer != null)
		{
			KV.SubsequentTriggers.Remove(TriggeredOffer);
			SaveSubsequentTriggersToServer();
		}
	}

	private void SaveSubsequentTriggersToServer()
	{
		Dictionary<string, object> KVs = new Dictionary<string, object>
		{
			{ "SubsequentTriggers", KV.SubsequentTriggers },
		};

		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UpdateKVs(null, null, KVs));
	}

	public void GetEnergyTariffs(out int energyRateTariff, out int energyMaxTariff)
	{
		energyRateTariff = m_energyRateTariff;
		energyMaxTariff = m_energyMaxTariff;
	}
	
	public void SetEnergyTariffs(int energyRateTariff, int energyMaxTariff)
	{
		StartCoroutine(SetEnergyTariffsCoroutine(energyRateTariff, energyMaxTariff, null, null));
	}

	public IEnumerator SetEnergyTariffsCoroutine(int energyRateTariff, int energyMaxTariff, System.Action onSuccess, System.Action onFailure)
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetEnergyTariffsCoroutine");
		
		string uploadString = "/profiles/" + Profile + "/energytariffs";
		string data = "{\"energyRateTariff\":" + energyRateTariff + ",\"EnergyMaxTariff\":" + energyMaxTariff + "}";
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", uploadString, data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		
		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}

		locker.Unlock();
	}


	public ProDancers.ProDancer PartnerProDancer
	{
		get
		{
			if (ProDancers.Instance != null)
			{
				string characterID = PartnerCharacterID;
				ProDancers.ProDancer proDancer = ProDancers.Instance.GetProDancer(characterID);
				return proDancer;
			}
			return null;
		}
	}

	public CharacterData FemaleCharacter
	{
		get
		{
			if (ProDancers.Instance != null)
			{
				string characterID = PartnerCharacterID;
				ProDancers.ProDancer proDancer = ProDancers.Instance.GetProDancer(characterID);

				if (!ProDancers.Instance.IsMale(proDancer))
				{
					ProDancers.Instance.FillInProDancerFeatures(proDancer, ref m_femaleCharacterData);
				}
			}
			return m_femaleCharacterData;
		}
	}
	
	public CharacterData MaleCharacter
	{
		get
		{
			if (ProDancers.Instance != null)
			{
				bool doNotShowPro = FtueStoreState.IsInFTUE() && string.IsNullOrEmpty(KV.ProDancerID);
				if (!doNotShowPro)
				{
					string characterID = PartnerCharacterID;
					ProDancers.ProDancer proDancer = ProDancers.Instance.GetProDancer(characterID);

					if (ProDancers.Instance.IsMale(proDancer))
					{
						ProDancers.Instance.FillInProDancerFeatures(proDancer, ref m_maleCharacterData);
					}
				}
			}
			return m_maleCharacterData;
		}
	}

	// Gacha Related stuff
	public int TimeToGacha
	{
		get
		{
			if (m_galvodorApiGeneral.ServerInfo == null)
				return 0;

			DateTime UCTTimeNow = GalvodorApiGeneral.GetDeveloperServerTimeNow();
			int secondsSinceLastShow = UCTTimeNow.GetUnixTimestamp() - m_lastGachaTime;

			return Mathf.Max(m_galvodorApiGeneral.ServerInfo.gachaTimer - secondsSinceLastShow, 0);
		}
	}

	public CloudAction CloudDecision { get; set; }

	public void Awake()
	{
		s_instance = this;
		CloudDecision = CloudAction.Pending;
		Objectives = new Match3Objectives.ObjectivesSaveData();
		LastShowTime = 0;
		AnalyticsInfo = new AnalyticsData();
        m_femaleCharacterData = GetDefaultCharacterData();
		m_maleCharacterData = GetDefaultPartnerCharacterData();
#if UNITY_IOS || UNITY_TVOS
		StoreName = "AppleAppStore";
		StoreGalvodorId = "apple";
#else
		StoreGalvodorId = "googleplay";
		StoreName = "GooglePlay";
#endif
		HardCurrency = 0;
	}

	public CharacterData GetDefaultCharacterData()
	{
		CharacterData defaults = default(CharacterData);
		List<string> accessories = new List<string> { "ACCESSORY45", "ACCESSORY46" };

		defaults.hairId = "HAIR1";
		defaults.hairClrId = "HAIRCLR1";
		defaults.headId = "HEAD1";
		defaults.eyesId = "EYES1";
		defaults.eyesClrId = "EYECLR1";
		defaults.clothingId = "CLOTHES1";
		defaults.shoesId = "SHOES1";
		defaults.skinClrId = "SKINCLR3";
		defaults.makeupId = "MAKEUP1";
		defaults.amuletId = "AMULET10";
		defaults.accessoryIds = accessories;

		return defaults;
	}
	
	public CharacterData GetDefaultPartnerCharacterData()
	{
		CharacterData defaults = default(CharacterData);
		List<string> accessories = new List<string> { "ACCESSORY45", "ACCESSORY46" };

		defaults.amuletId = "AMULET10";
		defaults.hairId = "HAIRM2";
		defaults.hairClrId = "HAIRCLRM1";
		defaults.headId = "HEADM1";
		defaults.eyesId = "EYESM1";
		defaults.eyesClrId = "EYESCLRM1";
		defaults.clothingId = "CLOTHESM1";
		defaults.shoesId = "SHOESM1";
		defaults.skinClrId = "SKINCLRM4";
		defaults.makeupId = "MAKEUPM1";
		defaults.accessoryIds = accessories;

		return defaults;
	}

	private void FillNullsWithDefault(ref CharacterData data, ref CharacterData defaults)
	{
		if (data.hairId == null) data.hairId = defaults.hairId;
		if (data.hairClrId == null) data.hairClrId = defaults.hairClrId;
		if (data.headId == null) data.headId = defaults.headId;
		if (data.eyesId == null) data.eyesId = defaults.eyesId;
		if (data.eyesClrId == null) data.eyesClrId = defaults.eyesClrId;
		if (data.clothingId == null) data.clothingId = defaults.clothingId;
		if (data.shoesId == null) data.shoesId = defaults.shoesId;
		if (data.skinClrId == null) data.skinClrId = defaults.skinClrId;
		if (data.makeupId == null) data.makeupId = defaults.makeupId;
	}

	public void FillNullsWithFemaleDefault(ref CharacterData data)
	{
		if (   data.hairId == null || data.hairClrId == null
		    || data.headId == null || data.eyesId == null
		    || data.eyesClrId == null || data.clothingId == null
		    || data.shoesId == null || data.skinClrId == null
		    || data.makeupId == null)
		{
			CharacterData defaults = GetDefaultCharacterData();
			FillNullsWithDefault(ref data, ref defaults);
		}
	}

	public void FillNullsWithMaleDefault(ref CharacterData data)
	{
		if (   data.hairId == null || data.hairClrId == null
		    || data.headId == null || data.eyesId == null
		    || data.eyesClrId == null || data.clothingId == null
		    || data.shoesId == null || data.skinClrId == null
		    || data.makeupId == null)
		{
			CharacterData defaults = GetDefaultPartnerCharacterData();
			FillNullsWithDefault(ref data, ref defaults);
		}
	}

	private bool VerifyResponse(string id, string profile)
	{
		return Id == id && Profile == profile;
	}

	private void SaveProfile(string secret, string id, string profile, int lastLogin)
	{
		PlayerPrefs.SetString("Secret", secret);
		PlayerPrefs.SetString("Id", id);
		PlayerPrefs.SetString("Profile", profile);
		PlayerPrefs.SetInt("LastLogin", lastLogin);
		PlayerPrefs.SetInt("LastAdvertSeen", LastAdvertSeen);
	}

	public IEnumerator InitialiseProfile()
	{
		Secret = PlayerPrefs.GetString("Secret", null);
		Id = PlayerPrefs.GetString("Id", null);
		Profile = PlayerPrefs.GetString("Profile", null);
		LastLogin = PlayerPrefs.GetInt("LastLogin", 0);
		LastAdvertSeen = PlayerPrefs.GetInt("LastAdvertSeen", 0);

		if (string.IsNullOrEmpty(Secret) || string.IsNullOrEmpty(Id) ||
		    string.IsNullOrEmpty(Profile))
		{
			// Create Profile

			bool initComplete = false;

			while (!initComplete)
			{
				// Get Profile and Secret from server
				GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/create", string.Empty, null, null, null);
				yield return StartCoroutine(operation);

				RegisterBlob data = operation.DeserializeResponse<RegisterBlob>();

				if (data != null && data.success)
				{
					Secret = data.secret;
					Id = data.id;
					Profile = data.profile;

					yield return StartCoroutine(SetFilteringInfo());

					GalvodorApiOperation inventoryOperation = m_galvodorApiAdapter.Upload(
						"POST",
						"/profiles/" + Profile + "/startinginventory",
						string.Empty,
						Id,
						Secret,
						Profile);

					yield return StartCoroutine(inventoryOperation);

					string postData = JsonUtility.ToJson(new TimezonePostData());

					GalvodorApiOperation timezoneOperation = m_galvodorApiAdapter.Upload(
						"PUT",
						"/profiles/" + Profile + "/timezone",
						postData,
						Id,
						Secret,
						Profile);

					yield return StartCoroutine(timezoneOperation);

					initComplete = true;
					SaveProfile(data.secret, data.id, data.profile, data.lastLogin);

					BratazoManagerScript.Instance.SetEVMERAIdentityState(BratazoManagerScript.EVMERAIdentityState.NewProfile);
				}

				if (!initComplete)
				{
					yield return new WaitForSeconds(1.0f);
				}
			}
		}
		else
		{
			BratazoManagerScript.Instance.SetEVMERAIdentityState(BratazoManagerScript.EVMERAIdentityState.ExistingProfile);
		}
	}

	public IEnumerator Sync()
	{
		if (!Syncing && Profile != null)
		{
			Log("Sync");

			SyncBlock.Locker locker = new SyncBlock.Locker();
			yield return locker.Lock(m_syncBlock, "PlayerProfile Sync");

			bool success = false;
			
			while (!success)
			{
				GalvodorApiOperation operation = m_galvodorApiAdapter.Download("/profiles/" + Profile, Id, Secret, Profile);
				yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

				ProfileBlob responseData = operation.DeserializeResponse<ProfileBlob>();
				success = UpdateProfile(responseData);

				if (responseData != null && responseData.profile != null && (responseData.profile.version == 0 || GameVersion != responseData.profile.version || string.IsNullOrEmpty(responseData.profile.sku)))
				{
					yield return SetFilteringInfoInSyncBlock();
				}

				if (!success)
				{
					Log("Sync Wait & Retry");
					yield return m_galvodorApiAdapter.ShowNetworkRetryAndWait();
				}
				else
				{
					if (PlayerPrefs.GetInt("ForceFameMapUpdate", 0) > 0)
					{
						PlayerPrefs.SetString("FameMapFame", Fans.ToString());
						PlayerPrefs.SetInt("ForceFameMapUpdate", 0);
					}

					if (PlayerPrefs.GetInt("LastProDilemmaDate", -1) == -1 && KV.LastProDilemma != -1)
					{
						PlayerPrefs.SetInt("LastProDilemmaDate", KV.LastProDilemma);
						PlayerPrefs.SetInt("ProDilemmaFTUE", 1);
					}

					if (PlayerPrefs.GetInt("GenderSet", 0) != 1 && KV.GenderSet == true)
					{
						PlayerPrefs.SetInt("GenderSet", 1);
					}

					if (KV.DailyReward != null)
					{
						string[] data = KV.DailyReward.Split(',');
						int Value = 0;
						for (int i = 0; i < data.Length; i++)
						{
							if (i == 0)
							{
								int.TryParse(data[i], out Value);
								PlayerPrefs.SetInt("LastRewardDay", Value);
							}
							else if (i == 1)
							{
								int.TryParse(data[i], out Value);
								PlayerPrefs.SetInt("RewardDayCount", Value);
							}
							else if (i == 2)
							{
								int.TryParse(data[i], out Value);
								PlayerPrefs.SetInt("RewardDayStreak", Value);
							}
						}
					}
				}
			}


			Log("Sync Complete");

			locker.Unlock();
		}
	}

	public void SocialLinkBegin(LinkType type)
	{
		StartCoroutine(SocialLink(type));
	}
	
	private IEnumerator SocialLink(LinkType type)
	{
		if (type == LinkType.GameKit || type == LinkType.Google)
		{
			if (!Social.localUser.authenticated)
			{
				yield break;
			}
		}
		yield return StartCoroutine(LinkProfileToSocialAccount(type));
		
		CloudDecision = CloudAction.Pending;
	}
	
	private bool NeedsSocialLink(LinkType type, string playerId)
	{
		string storedPlayerId = PlayerPrefs.GetString("Social_" + type, null);
		if (!string.IsNullOrEmpty(storedPlayerId) && storedPlayerId == playerId)
		{
			return false;
		}
		
		return true;
	}
	
	private void SaveSocialLink(LinkType type, string playerId)
	{
		PlayerPrefs.SetString("Social_" + type, playerId);
		PlayerPrefs.Save();
	}
	
	private SocialPostData GetSocialPostData(LinkType type, string lastId)
	{
		switch (type)
		{
		case LinkType.GameKit:
			return new GameKitPostData(lastId);
		case LinkType.Facebook:
			return new FacebookPostData(lastId);
		case LinkType.Google:
			return new GooglePlayPostData(lastId);
		default:
			return null;
		}
	}

	private IEnumerator LinkProfileToSocialAccount(LinkType type)
	{
		SocialPostData data = GetSocialPostData(type, null); // No merging
		if (data == null)
		{
			yield break;
		}
		
		while (data.currentStatus == SocialPostData.InitStatus.Busy)
		{
			yield return null;
		}
		
		if (data.currentStatus == SocialPostData.InitStatus.Failed)
		{
			yield break;
		}
		
		// Report Connected to social media stat to embedding
		SeldeVik.BratazoHelper.ConnectedToSocialMedia(type, data);
		
		if (!NeedsSocialLink(type, data.GetPlayerId()))
		{
			yield break;
		}
		
		string JsonConvertresult = JsonUtility.ToJson(data);
		string skuString = "/USA";
		
		if (type != LinkType.Facebook)
		{
			skuString = string.Empty;
		}
		
		string callString = "/external/" + ms_linkTypeExtensions[type] + "/retrieve_id" + skuString;
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", callString, JsonConvertresult, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		RegisterBlob postResult = operation.DeserializeResponse<RegisterBlob>();
		if (postResult != null && postResult.success)
		{
			if (!string.IsNullOrEmpty(postResult.id) && !string.IsNullOrEmpty(postResult.secret) && !string.IsNullOrEmpty(postResult.profile))
			{
				if (postResult.id == Id && postResult.secret == Secret && postResult.profile == Profile)
				{
					yield break;
				}

				CloudDecision = CloudAction.Pending;

				if (OnCloudDecisionIsRequired != null)
				{
					if (FtueStoreState.IsInFTUE())
					{
						CloudDecision = CloudAction.SwitchToCloudSave;
					}
					else
					{
						GalvodorApiOperation getOperation = m_galvodorApiAdapter.Download("/profiles/" + postResult.profile, postResult.id, postResult.secret, postResult.profile);
						yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(getOperation));
						ProfileBlob responseData = getOperation.DeserializeResponse<ProfileBlob>();

						OnCloudDecisionIsRequired(PlayerName, Fans, HardCurrency,
						                          responseData.profile.playerName,
						                          responseData.profile.fans,
						                          responseData.profile.hardcurrency);
					}
				}

				while (CloudDecision == CloudAction.Pending)
				{
					yield return null;
				}

				if (CloudDecision == CloudAction.SwitchToCloudSave)
				{
					string replaceData = "{\"newID\":\"" + postResult.id + "\",\"oldID\":\"" + Id + "\"}";

					operation = m_galvodorApiAdapter.Upload("POST", "/external/updateLocal", replaceData, Id, Secret, Profile);
					yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

					PlayerPrefs.DeleteAll();
					SaveProfile(postResult.secret, postResult.id, postResult.profile, postResult.lastLogin);
					BratazoManagerScript.Instance.SetEVMERAIdentityState(BratazoManagerScript.EVMERAIdentityState.MergeProfile);
					SaveSocialLink(type, data.GetPlayerId());

					AkSoundEngine.PostEvent("ReloadGame", WwiseAudioEvent.DefaultSoundObject);

					m_match3Objectives.ClearCachedObjectiveLists();
					DailyChallengeManager.Reset();
					BundleManager.Instance.UnloadAllAssetBundles();
					ScenePackageManager.Instance.Reset();
					SceneManager.LoadScene("BootstrapScene");

					I2.Loc.LocalizationManager.ResetLanguage();
					
					GameObject globalLoader = GameObject.Find("GlobalObjectLoader");
					if (globalLoader != null)
					{
						Destroy(globalLoader);
					}

					PlayerPrefs.SetInt("ForceFameMapUpdate", 1); // causes the profile to redownload and set fame map to correct fans setting (from the other profile).
					yield break;
				}
				else if (CloudDecision == CloudAction.ReplaceCloudSave)
				{
					BratazoManagerScript.Instance.SetEVMERAIdentityState(BratazoManagerScript.EVMERAIdentityState.MergeProfile);
					data.last_id = postResult.id;
				}
				else if (CloudDecision == CloudAction.MergeCloudSave)
				{
					string mergeData  = "{\"ids\":[";
					mergeData += "{\"id\":\"" + Id + "\",\"secret\":\"" + Secret + "\"},";
					mergeData += "{\"id\":\"" + postResult.id + "\",\"secret\":\"" + postResult.secret + "\"}";
					mergeData += "]}";
					
					operation = m_galvodorApiAdapter.Upload("POST", "/external/merge", mergeData, Id, Secret, Profile);
					yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
					
					postResult = operation.DeserializeResponse<RegisterBlob>();
					if (postResult != null && postResult.success)
					{
						if (postResult.id != Id || postResult.secret != Secret)
						{
							BratazoManagerScript.Instance.SetEVMERAIdentityState(BratazoManagerScript.EVMERAIdentityState.MergeProfile);
						}
					}
				}
				else
				{
					yield break;
				}
			}
			
			JsonConvertresult = JsonUtility.ToJson(data);
			callString = "/external/" + ms_linkTypeExtensions[type] + "/link";
			operation = m_galvodorApiAdapter.Upload("POST", callString, JsonConvertresult, Id, Secret, Profile);
			yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
			
			postResult = operation.DeserializeResponse<RegisterBlob>();
			if (postResult != null && postResult.success)
			{
				SaveSocialLink(type, data.GetPlayerId());
			}
		}
	}

	public bool UpdateProfile(ProfileBlob data)
	{
		if (data != null)
		{
			if (data.success &&
			    VerifyResponse(data.profile.owner, data.profile.profile))
			{
				PlayerName = data.profile.playerName;
				HardCurrency = data.profile.hardcurrency;
				Fans = (long) data.profile.fans;
				CreationTime = data.profile.creationTime;
				if (data.profile.ftue != null && Enum.IsDefined(typeof(FtueStoreState.FTUEState), data.profile.ftue))
				{
					FtueState = (FtueStoreState.FTUEState)Enum.Parse(typeof(FtueStoreState.FTUEState), data.profile.ftue);
				}
				else
				{
					FtueState = FtueStoreState.FTUEState.Boot;
				}
				Stars = data.profile.stars;
				LastShowTime = data.profile.lastShowTime;
				Objectives = data.profile.objectives;
				Timezone = data.profile.timezone;
				segmentsLocal = data.profile.segments;

				KV = data.profile.kv;
				Dev = data.profile.dev;
				LbType = data.profile.lbType;

				if (SceneManager.GetActiveScene().name == "BootstrapScene")
				{
					PendingBuckets = data.profile.pendingBuckets2;
					AnalyticsInfo = data.profile.analytics;
				}

				if (!data.profile.character.coupleFormat)
				{
                    data.profile.character.GetOldFormatData(ref m_femaleCharacterData);

				}
				else
				{
                    data.profile.character.GetFemaleData(ref m_femaleCharacterData);
					data.profile.character.GetMaleData(ref m_maleCharacterData);
				}

                FillNullsWithFemaleDefault(ref m_femaleCharacterData);
				FillNullsWithMaleDefault(ref m_maleCharacterData);

				m_energy = data.profile.energy;
				m_energyTime = data.profile.energyTime;

				m_energyRateTariff = data.profile.energyRateTariff;
				m_energyMaxTariff = data.profile.energyMaxTariff;
				m_lastGachaTime = data.profile.gachaTime;

				m_analyticsHelper.SetElementData("Current Currency", data.profile.hardcurrency);
				m_analyticsHelper.SetElementData("Current Fans", data.profile.fans);
				m_analyticsHelper.SetElementData("Install Time", data.profile.creationTime);
				m_analyticsHelper.SetElementData("FTUE State", data.profile.ftue);
				m_analyticsHelper.SetElementData("Current Stars", data.profile.stars);
				m_analyticsHelper.SetElementData("Last Gacha Time", data.profile.gachaTime);
				m_analyticsHelper.SetElementData("Character Data", m_femaleCharacterData.ToAnalyticsValue());
				m_analyticsHelper.SetElementData("Current Energy", data.profile.energy);
				m_analyticsHelper.SetElementData("Max Energy", EnergyMax());

				if (OnProfileSynced != null)
				{
					OnProfileSynced();
				}

				return true;
			}
		}

		return false;
	}

	public void ClearStars()
	{
		StartCoroutine(ConsumeStars(null, null));
	}

	public IEnumerator ConsumeStars(Action onSuccess = null, Action onFailure = null)
	{
		Log("ConsumeStars Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "ConsumeStars");
		Log("ConsumeStars Begin");

		string data = JsonUtility.ToJson(new StarsPostData(0));
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", "/profiles/" + Profile + "/stars", data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("ConsumeStars Done");
		locker.Unlock();
	}

	public IEnumerator UpdateKVs(Action onSuccess, Action onFailure, Dictionary<string, object> kvData)
	{
		Log("KVs Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "UpdateKVs");
		Log("KVs Begin");

		Dictionary<string, object> kvObject = new Dictionary<string, object>{ { "kv", kvData }};
		string data = JsonConvert.SerializeObject(kvObject);
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", "/profiles/" + Profile + "/kv/update", data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("KVs Done");
		locker.Unlock();
	}

	public IEnumerator SetCatalogue(Action onFailure, string catalogue)
	{
		if (segmentsLocal.catalogue == catalogue || (string.IsNullOrEmpty(segmentsLocal.catalogue) && string.IsNullOrEmpty(catalogue)))
		{
			// no need to cause a sync to stall or anything
			yield break;
		}

		Log("Catalogue Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetCatalogue");
		Log("Catalogue Begin");
		
		Dictionary<string, object> dataObject = new Dictionary<string, object>
		{
			 { "catalogue", catalogue },
		};
		
		string data = Json.Serialize(dataObject);
		GalvodorApiOperation Operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + Profile + "/segments", data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(Operation));

		SegmentsResponse result = Operation.DeserializeResponse<SegmentsResponse>();
		if (result != null && result.success)
		{
			segmentsLocal = result.segments;
			StartCoroutine(m_purchasableItemData.Sync());
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("Catalogue Done");
		locker.Unlock();
	}

	public IEnumerator SendAnalyticsWait()
	{
		SendingAnalytics = true;
		
		string data = JsonUtility.ToJson(AnalyticsInfo);
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", "/profiles/" + Profile + "/analytics", data, Id, Secret, Profile);
		yield return StartCoroutine(operation);

		AnalyticsResponse response = operation.DeserializeResponse<AnalyticsResponse>();
		
		if (response != null && response.success)
		{
		}
		
		SendingAnalytics = false;
	}

	public void SendAnalyticsBegin()
	{
		if (!m_AnalyticsActive)
		{
			StartCoroutine(SendAnalytics());
		}
		else
		{
			m_AnalyticsPending = true;
		}
	}
	
	private IEnumerator SendAnalytics()
	{
		SendingAnalytics = true;
		m_AnalyticsActive = true;

		string data = JsonUtility.ToJson(AnalyticsInfo);
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", "/profiles/" + Profile + "/analytics", data, Id, Secret, Profile);
		yield return StartCoroutine(operation);
		
		AnalyticsResponse response = operation.DeserializeResponse<AnalyticsResponse>();
		
		if (response != null && response.success)
		{
		}

		m_AnalyticsActive = false;
		SendingAnalytics = false;
		if (m_AnalyticsPending)
		{
			m_AnalyticsPending = false;
		}
	}

	public IEnumerator PurchaseRespin(Action onSuccess, Action onFailure, GameManager.CoreLoopTypeEnum coreLoopType)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseRespin");
		
		int respinCount = 0;
		if (coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
		{
			respinCount = PlayerPrefs.GetInt("TrainingRespin",0);
		}
		else if (coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
		{
			respinCount = PlayerPrefs.GetInt("RehearsalRespin",0);
		}
		
		int respinCost = 5;
		if (respinCount == 0)
		{
			respinCost = m_galvodorApiGeneral.ServerInfo.respinCost1;
		}
		else if (respinCount == 1)
		{
			respinCost = m_galvodorApiGeneral.ServerInfo.respinCost2;
		}
		else if (respinCount == 2)
		{
			respinCost = m_galvodorApiGeneral.ServerInfo.respinCost3;
		}
		else
		{
			respinCost = m_galvodorApiGeneral.ServerInfo.respinCost4;
		}

		string data = respinCost.ToString();

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/purchaseGeneral",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		locker.Unlock();
	}
	
	public IEnumerator PurchaseProDancer(Action onSuccess, Action onFailure, ProDancerInfoCanvas.PurchaseType type, int cost)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseProDancer");
		string data = cost.ToString();

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/purchaseGeneral",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		locker.Unlock();
	}

	public IEnumerator PurchaseRename(Action onSuccess, Action onFailure)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseRename");
		
		string data = m_galvodorApiGeneral.ServerInfo.renameCost.ToString();
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/purchaseGeneral",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null)
			{
				Dictionary<string, object> ParameterDictionary = new Dictionary<string, object>
				{
					{ "gem_balance", HardCurrency },
					{ "gems_out", m_galvodorApiGeneral.ServerInfo.renameCost },
				};

				AnalyticsManager.Instance.SendAnalytics(AnalyticsManager.GameAnalyticsEvents.purchaseRename, ParameterDictionary);

				BratazoHelper.PurchaseSoft(
					"purchaseRename",
					"purchaseRename",
					1,
					m_galvodorApiGeneral.ServerInfo.renameCost,
					"gems",
					string.Empty);
				
				onSuccess();
			}
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		locker.Unlock();
	}

	public IEnumerator PurchaseShow(Action onSuccess, Action onFailure)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseShow");

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/show/purchase",
			"{}",
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		int showCooldown = ShowCooldown;
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		
		if (success)
		{
			if (onSuccess != null)
			{
				Dictionary<string, object> ParameterDictionary = new Dictionary<string, object>
				{
					{ "gem_balance", HardCurrency },
					{ "gems_out", m_galvodorApiGeneral.ServerInfo.showCost },
					{ "show_replay_in", 1 },
				};

				AnalyticsManager.Instance.SendAnalytics(AnalyticsManager.GameAnalyticsEvents.purchaseLiveShowReplay, ParameterDictionary);

				onSuccess();
			}
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		locker.Unlock();
	}

	public IEnumerator PurchaseKV(Action onSuccess, Action onFailure, int cost, Dictionary<string, object> kvData)
	{
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseKV");

		Dictionary<string, object> kvObject = new Dictionary<string, object>
		{
			{ "cost", cost},
			{ "kv", kvData },
		};

		string data = MiniJSON.Json.Serialize(kvObject);
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + Profile + "/purchaseGeneral", data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		locker.Unlock();
	}

	public IEnumerator SetShowDone(Action onSuccess, Action onFailure)
	{
		Log("SetShowDone Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetShowDone");
		Log("SetShowDone Begin");
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/show/v2",
			"{}",
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		locker.Unlock();
	}

	public IEnumerator SetFilteringInfo()
	{
		Log("SetFilteringInfo Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetFilteringInfo");
		yield return SetFilteringInfoInSyncBlock();
		locker.Unlock();
	}

	private FilterInfo GetFilterInfo()
	{
		// Make sure the store version is reported even when it was not set yet.
		if (string.IsNullOrEmpty(BootstrapScript.VersionNumberString))
		{
			TextAsset textFile = Resources.Load("StoreVersion") as TextAsset;
			if (textFile != null && textFile.text != null)
			{
				BootstrapScript.VersionNumberString = textFile.text;
			}
			else
			{
				BootstrapScript.VersionNumberString = "2.2";
			}
		}

		GameVersion = BRIBERO.Utilities.VersionStringToInt(BootstrapScript.VersionNumberString);

		return new FilterInfo(GalvodorApiAdapter.SKU, GameVersion);
	}

	private IEnumerator SetFilteringInfoInSyncBlock()
	{
		Log("SetFilteringInfo Begin");
		string data = JsonUtility.ToJson(GetFilterInfo());

		// POST filter info every time player logs in, to prevent (local) filtering data being stale while another player is logged in.

		bool callComplete = false;
		while (!callComplete)
		{
			GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
				"PUT",
				"/profiles/" + Profile + "/setfilterinfo",
				data,
				Id,
				Secret,
				Profile);
			
			yield return StartCoroutine(operation);
			
			ProfileBlob response = operation.DeserializeResponse<ProfileBlob>();
			
			if (response != null && response.success)
			{
				callComplete = true;
			}
			
			if (!callComplete)
			{
				yield return new WaitForSeconds(1); // try again in 1 second
			}
		}
		
		Log("SetFilteringInfo Done");
	}

	public IEnumerator FetchAdvertisingId()
	{
		if (m_fetchedAdvertisingId) yield break;

		if (!Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
			{
				Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
			    if (trackingEnabled)
				{
					m_advertisingId = advertisingId;
				}
				m_fetchedAdvertisingId = true;
				return;
    		}))
		{
			m_fetchedAdvertisingId = true;
		}

		while (m_fetchedAdvertisingId == false)
		{
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	public IEnumerator Login()
	{
		yield return FetchAdvertisingId();

		Log("Login Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "Login");
		yield return LoginInSyncBlock();
		locker.Unlock();
	}

	public bool CacheCombiResponses(GalvodorApiOperation operation)
	{
		CombiResponseBlob result = operation.DeserializeResponse<CombiResponseBlob>();
		
		if (result != null && result.success)
		{
			foreach (CombiResponse response in result.responses)
			{
				GalvodorApiCache.Cache(m_galvodorApiAdapter.BaseURI + response.url, response.content, response.cacheControl);
			}

			return true;
		}
		else
		{
			return false;
		}
	}
		
	private IEnumerator LoginInSyncBlock()
	{
		Log("Login Begin");

		// POST filter info with heartbeat.

		string data = JsonUtility.ToJson(new LoginData(GetFilterInfo(), DeviceScaling.GetQualityDeviceID(), StoreGalvodorId, m_advertisingId));
			
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
				"POST",
				"/combi/" + Profile + "/login",
				data,
				Id,
				Secret,
				Profile);
			
		yield return StartCoroutine(operation);
			
		if (CacheCombiResponses(operation))
		{
			Log("Login Done");
			BratazoEngine engine = BratazoEngine.instance;
			GameObject obj = engine.embeddingScript.gameObject;
			BratazoManagerScript script = obj.GetComponent<BratazoManagerScript>();
			script.CacheEVMERAPlayerSettings(Secret, Id, Profile, LastLogin, CreationTime);
		}
		else	// old flow if the combi fails.
		{
			Log("Login failed, using old flow");
			yield return SetFilteringInfoInSyncBlock();
		}
	}

	public IEnumerator SetQualityInfo(string deviceModelInput, int currentQualityInput, int ClothQuality, int targetFramerate, Action onSuccess, Action onFailure)
	{
		Log("SetQualityInfo Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetQualityInfo");
		Log("SetQualityInfo Begin");

		string data = JsonUtility.ToJson(new QualityReport(deviceModelInput, currentQualityInput, ClothQuality, targetFramerate));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/qualitysettings",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		Log("SetQualityInfo Done");
		
		locker.Unlock();
	}

	public IEnumerator AddStars(int newStars, Action onSuccess = null, Action onFailure = null)
	{
		PlayerPrefs.SetInt("New_Stars", newStars);
		Log("AddStars Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "AddStars");
		Log("AddStars Begin");
		string data = JsonUtility.ToJson(new StarsPostData(newStars));

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/stars",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		
		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("AddStars Done");
		locker.Unlock();
	}

	public PreAddFansState PreAddFans(long newFans)
	{
		PlayerPrefs.SetInt("New_Fans", (int)newFans);

		// quick fix for double fan payout bug, skips the following line to prevent the second one happening somehow
		if (m_gameStateVariables.m_newFans == false) m_gameStateVariables.m_previousFans = Fans;

		PreAddFansState returnData = new PreAddFansState()
		{
			hardCurrency = HardCurrency,
			energy = m_energy,
			fans = Fans + 1, // 1 is the min any dilemma must add, so its a good value to ensure at least one of each is added in the post-add test
		};

		return returnData;
	}

	public IEnumerator PostAddFans(PreAddFansState pre)
	{
		m_gameStateVariables.m_newFans = true;
		m_gameStateVariables.m_hardCurrencyIncreaseBy = HardCurrency - pre.hardCurrency;
		m_gameStateVariables.m_energyIncreaseBy = (int)m_energy - (int)pre.energy;
		if (m_gameStateVariables.m_hardCurrencyIncreaseBy > 0 || m_gameStateVariables.m_energyIncreaseBy > 0)
		{
			m_gameStateVariables.m_newReward = true;
		}

		yield return StartCoroutine(m_playerInventory.Sync());

		List<RewardItem> newRewards = new List<RewardItem>();
		FansManager.Instance.FindFameRewards(pre.fans, Fans, newRewards);

		// process any objective restagger reward
		bool needTrainingReroll = false;
		DanceScript.DanceType rerollDanceType = DanceScript.DanceType.Quickstep;

		#region Analytics
		int energyEarned = 0;
		int gemsEarned = 0;
		string danceEarned = "No Dance";
		string dressEarned = "No Dress";
		#endregion Analytics

		for (int i = 0; i < newRewards.Count; ++i)
		{
			ItemType type = BRIBERO.Utilities.ParseEnum<ItemType>(newRewards[i].type);
			if (type == ItemType.DanceMove) // dance move
			{
				DanceScript.MoveType moveType;
				if (DanceScript.TryGetDanceMoveFromUniqueID(newRewards[i].id, out moveType))
				{
					rerollDanceType = DanceScript.DanceMoveToDanceType(moveType);
					needTrainingReroll = true;
				}
			}

			#region Analytics
			if (newRewards[i].type == "Currency")
			{
				switch (newRewards[i].id)
				{
				case "HardCurrency":
					{
						gemsEarned = newRewards[i].quantity;
						break;
					}
				case "Energy":
					{
						energyEarned = newRewards[i].quantity;
						break;
					}
				}
			}
			else if (newRewards[i].type == "DanceMove")
			{
				danceEarned = newRewards[i].id;
			}
			else if (newRewards[i].type == "Clothing")
			{
				dressEarned = newRewards[i].id;
			}
			
			if (i + 1 >= newRewards.Count || newRewards[i].requiredFame != newRewards[i + 1].requiredFame)
			{
				// sum of reward items for the same rank is only sent once
				Dictionary<string, object> ParameterDictionary = new Dictionary<string, object>
				{
					{"new_rank", (FansManager.Instance.GetCurrentRank().m_index  + 1)},
					{"gem_balance", HardCurrency},
					{"gems_in", gemsEarned},
					{"energy_in", energyEarned},
					{"energy_balance", Energy},
					{"dance_in", danceEarned},
					{"dress_id", dressEarned},
				};
				
				AnalyticsManager.Instance.SendAnalytics(AnalyticsManager.GameAnalyticsEvents.fameRankUp, ParameterDictionary);

				// Fame level reached with rank value as the value
				SeldeVik.BratazoHelper.LevelUp(FansManager.Instance.GetCurrentRank().m_index + 1);

				energyEarned = 0;
				gemsEarned = 0;
				danceEarned = "No Dance";
				dressEarned = "No Dress";
			}
			#endregion Analytics
		}

		if (needTrainingReroll)
		{
			m_match3Objectives.NewDance(rerollDanceType);
			yield return GenerateAndSetObjectivesInSyncBlock(m_playerInventory, m_match3Objectives, GameManager.CoreLoopTypeEnum.SingleMoveTraining, false, null, null);
		}
	}

	public IEnumerator AddFans(long newFans, string reason, Action onSuccess, Action onFailure)
	{
		if (newFans <= 0)
			yield break;

		BatchPost batch = new BatchPost();
		yield return batch.AddFans(newFans, reason, onSuccess, onFailure);
		yield return batch.Apply();
	}

	public IEnumerator SetFans(long newFans, Action onSuccess = null, Action onFailure = null)
	{
		m_gameStateVariables.m_newFans = false; // this is so that these fans can be added at the next dilemma
		m_gameStateVariables.m_previousFans = newFans;

		Log("SetFans Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetFans");
		Log("SetFans Begin");

		string data = JsonUtility.ToJson(new FansPostData(newFans, "setup"));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/setfans",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		
		if (success)
		{
			if (onSuccess != null) 
			{
				onSuccess();
				m_gameStateVariables.m_newFans = true; // this is so that these fans can be added at the next dilemma
			}
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("SetFans Done");
		locker.Unlock();
	}

	public void ClaimReward(string challenge, bool lifetime = false, Action onSuccess = null, Action onFailure = null)
	{
		StartCoroutine(ClaimRewardHelper(challenge, lifetime, onSuccess, onFailure));
	}

	private IEnumerator ClaimRewardHelper(string challenge, bool lifetime, Action onSuccess, Action onFailure)
	{
		string lowerChallenge = challenge.ToLower();
		Log(string.Format("ClaimRewardHelper '{0}({1})'", challenge, lowerChallenge));

		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "ClaimRewardHelper");

		string uploadString = string.Format("/profiles/{0}/challenges/{1}/finish/{2}", Profile, (lifetime ? "lifetime" : "daily"), lowerChallenge);
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", uploadString, string.Empty, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		locker.Unlock();

		bool success = false;
		string stateMessage = string.Empty;
		if (lifetime)
		{
			LifetimeRewardBlob responce = operation.DeserializeResponse<LifetimeRewardBlob>();
			if (responce != null)
			{
				success = responce.success;
				stateMessage = responce.stateMessage;
			}
		}
		else
		{
			DailyRewardBlob responce = operation.DeserializeResponse<DailyRewardBlob>();
			if (responce != null)
			{
				success = responce.success;
				stateMessage = responce.stateMessage;
			}
		}

		bool syncProfile = success;
		if (!success && !string.IsNullOrEmpty(stateMessage))
		{
			success = (stateMessage.ToLower() == "ChallengeFinished".ToLower());
		}

		if (syncProfile) RefreshProfileBegin(); 			//ensure CC is always up to date

		Action action = success ? onSuccess : onFailure;
		if (action != null)
		{
			action();
		}

		Log(string.Format("ClaimRewardHelper '{0}' done", challenge));
	}

	public void RegisterDailyRewards(int remainingTime, Action onSuccess, Action onFailure)
	{
		StartCoroutine(RegisterDailyRewardsHelper(remainingTime, onSuccess, onFailure));
	}

	private IEnumerator RegisterDailyRewardsHelper(int remainingTime, Action onSuccess, Action onFailure)
	{
		Log("RegisterDailyRewardsHelper");
		
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "RegisterDailyRewardsHelper");
		
		string uploadString = string.Format("/profiles/{0}/challenges/daily/register/{1}", Profile, remainingTime);
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", uploadString, "{}", Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		locker.Unlock();
		
		RegisterDailyRewardsBlob responce = operation.DeserializeResponse<RegisterDailyRewardsBlob>();
		bool success = false;
		if (responce != null)
		{
			success = responce.success;
			if (!success && !string.IsNullOrEmpty(responce.stateMessage))
			{
				success = (responce.stateMessage.ToLower() == "ActiveChallengesExist".ToLower());
			}
		}

		DailyChallengesEndTime = success ? responce.dailyChallengesEndTime : -1;

		Action action = success ? onSuccess : onFailure;
		if (action != null) action();
		
		Log("RegisterDailyRewardsHelper - done");
	}

	public IEnumerator GetLeaderboardStats(string userID, Action onSuccess, Action onFailure)
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GetLeaderboardStats");
		
		string uploadString = string.Format("/profiles/{0}/statistics", userID);
		GalvodorApiOperation operation = m_galvodorApiAdapter.Download(uploadString, Id, Secret, Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		locker.Unlock();

		LeaderboardStatsBlob responce = operation.DeserializeResponse<LeaderboardStatsBlob>();

		bool success = false;
		if (responce != null)
		{
			success = responce.success;
			if (success)
			{
				LeaderboardStats.Instance.m_leaderboardStats = responce.data;
			}
		}
		
		Action action = success ? onSuccess : onFailure;
		if (action != null) action();
	}

	public IEnumerator ClearCharacterData(FtueStoreState.FtueCharacter character)
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "ClearCharacterData");

        CharacterData emptyData = GetDefaultCharacterData();
        switch (character)
		{
		case FtueStoreState.FtueCharacter.CustomBlue:
		{
				string clothing = emptyData.clothingId;
				emptyData.CopyNonNullValues(m_femaleCharacterData);
				emptyData.clothingId = clothing;
		}
			break;
		case FtueStoreState.FtueCharacter.CustomYellow:
		{
				emptyData.CopyNonNullValues(m_femaleCharacterData);
				emptyData.clothingId = "CLOTHES4";
		}
			break;
		}

		string characterDataJson = JsonUtility.ToJson(new CharacterDataGalvodorApi(emptyData, m_maleCharacterData, false));
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/character",
			characterDataJson,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		locker.Unlock();
	}

	public IEnumerator ClearObjectives()
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "ClearObjectives");

		Objectives = new Match3Objectives.ObjectivesSaveData();

		string data = JsonUtility.ToJson(Objectives);

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/objectives",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		locker.Unlock();
	}

	public IEnumerator SetFtueState(FtueStoreState.FTUEState ftueState, Action onSuccess = null, Action onFailure = null)
	{
		PlayerPrefs.SetString("FtueState", ftueState.ToString());

		Log("SetFtueState Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetFtueState");
		Log("SetFtueState Begin");

		string data = JsonUtility.ToJson(new FtuePostData(ftueState.ToString()));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/ftue",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("SetFtueState Done");
		locker.Unlock();
	}

	public IEnumerator SetPlayerName(string playerName, Action onSuccess, Action onFailure = null)
	{
		Log("SetPlayerName Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetPlayerName");
		Log("SetPlayerName Begin");
		
		string data = JsonUtility.ToJson(new PlayerNamePostData(playerName));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/playerName",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("SetPlayerName Done");
		locker.Unlock();
	}

	public IEnumerator AddEnergy(float addedEnergy, Action onSuccess = null, Action onFailure = null)
	{
		Log("AddEnergy Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "AddEnergy");
		Log("AddEnergy Begin");

		int maxEnergy = EnergyMax();
		if (Energy + addedEnergy > maxEnergy)
		{
			addedEnergy = maxEnergy - Energy;
		}

		if (addedEnergy <= 0f) // if still 0, return 
		{
			Log("AddEnergy Zero");
			locker.Unlock();
			yield break;
		}

		string data = JsonUtility.ToJson(new EnergyPostData(addedEnergy));
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/dilemma/energy",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
		
		Log("AddEnergy Done");
		locker.Unlock();
	}

	public IEnumerator PurchaseExtraDanceMoves(Action onSuccess, Action onFailure)
	{
		Log("Purchase ExtraDanceMoves Entry");
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}

		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseExtraDanceMoves");
		Log("Purchase ExtraDanceMoves Begin");

		int purchaseCost = 50;
		if (PurchaseCount == 0)
		{
			purchaseCost = m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost1;
		}
		else if (PurchaseCount == 1)
		{
			purchaseCost = m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost2;
		}
		else if (PurchaseCount == 2)
		{
			purchaseCost = m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost3;
		}
		else
		{
			purchaseCost = m_galvodorApiGeneral.ServerInfo.extraDanceMoveCost4;
		}

		string data = purchaseCost.ToString();
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/purchaseDanceMoves",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			PurchaseCount += 1;

			if (onSuccess != null)
			{
				onSuccess();
				Dictionary<string, object> ParameterDictionary = new Dictionary<string, object>
				{
					{ "gem_balance", HardCurrency },
					{ "moves_in", 5 },
					{ "gems_out", purchaseCost},
					{ "purchase_count", PurchaseCount },
				};

				AnalyticsManager.Instance.SendAnalytics(AnalyticsManager.GameAnalyticsEvents.purchaseExtraMoves, ParameterDictionary);

				BratazoHelper.PurchaseSoft(
					"purchase5ExtraMoves",
					"purchase5ExtraMoves",
					PurchaseCount,
					purchaseCost,
					"gems",
					string.Empty);
			}
		}
		else
		{
			if (onFailure != null) onFailure();
		}

		Log("PurchaseEnergy Done");
		locker.Unlock();
	}

	public IEnumerator PurchaseEnergy(float energyToPurchase, Action onSuccess, Action onFailure)
	{
		Log("PurchaseEnergy Entry");
		if (DevOptions.ShouldPurchasesAlwaysFail())
		{
			if (onFailure != null) onFailure();
			yield break;
		}

		if (energyToPurchase <= 0) // if 0, return 
		{
			Log("PurchaseEnergy Zero");
			yield break;
		}

		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "PurchaseEnergy");
		Log("PurchaseEnergy Begin");
		float currentEnergy = Energy;

		string data = JsonUtility.ToJson(new EnergyPostData(energyToPurchase));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/purchaseenergy",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null)
			{
				onSuccess();

				Dictionary<string, object> ParameterDictionary = new Dictionary<string, object>
				{
					{ "gem_balance", HardCurrency },
					{ "gems_out", m_galvodorApiGeneral.ServerInfo.energyData.refilEnergyCostHardCurrency },
					{ "energy_in", EnergyMax() - currentEnergy },
					{ "energy_balance", Energy }
				};

				AnalyticsManager.Instance.SendAnalytics(AnalyticsManager.GameAnalyticsEvents.purchaseEnergy, ParameterDictionary);

				BratazoHelper.PurchaseSoft(
					"purchaseEnergy",
					"purchaseEnergy",
					(int)(50.0f - currentEnergy),
					m_galvodorApiGeneral.ServerInfo.energyData.refilEnergyCostHardCurrency,
					"gems",
					String.Empty);
			}
		}
		else
		{
			if (onFailure != null) onFailure();
		}

		Log("PurchaseEnergy Done");
		locker.Unlock();
	}

	public void DrainEnergy(int amount)
	{
		StartCoroutine(DrainEnergy(amount, null, null));
	}

	private IEnumerator DrainEnergy(int amount, Action onSuccess, Action onFailure)
	{
		Log("EmptyEnergy Entry");
		m_pendingEnergyDrain += amount;
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "DrainEnergy");
		Log("EmptyEnergy Begin");

		string data = JsonUtility.ToJson(new EnergyPostData(amount));
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/drainenergy",
			data,
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}

		m_pendingEnergyDrain -= amount;
		Log("EmptyEnergy Done");
		locker.Unlock();
	}

	// since new dances aren't during an objective generation this is called (by the donations manager to prevent the reroll crash)
	public void AddNewDanceExternally(PlayerInventory inventory, DanceScript.DanceType danceType)
	{
		m_match3Objectives.NewDance(danceType);
		StartCoroutine(GenerateAndSetObjectives(m_playerInventory, m_match3Objectives, GameManager.CoreLoopTypeEnum.SingleMoveTraining, false, null, null));
	}

	public void BeginGenerateAndSetObjectives(PlayerInventoryInterface inventory, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType, bool fixupOnly, Action onSuccess = null, Action onFailure = null)
	{
		StartCoroutine(GenerateAndSetObjectives(inventory, objectives, coreLoopType, fixupOnly, onSuccess, onFailure));
	}

	public IEnumerator GenerateAndSetObjectives(PlayerInventoryInterface inventory, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType, bool fixupOnly, Action onSuccess, Action onFailure)
	{
		Log("GenerateAndSetObjectives Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GenerateAndSetObjectives");
		Log("GenerateAndSetObjectives Begin");
		yield return GenerateAndSetObjectivesInSyncBlock(inventory, objectives, coreLoopType, fixupOnly, onSuccess, onFailure);
		Log("GenerateAndSetObjectives Done");
		locker.Unlock();
	}

	public IEnumerator GenerateAndSetObjectivesInSyncBlock(PlayerInventoryInterface inventory, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType, bool fixupOnly, Action onSuccess, Action onFailure)
	{
		if (!GenerateObjectives(inventory, objectives, coreLoopType, fixupOnly))
		{
			yield break;
		}
		yield return SetObjectivesInSyncBlock(Objectives, delegate()
		{
			//choose the objectives both locally and to the server
			m_match3Objectives.ChooseObjectives(coreLoopType); 
			if (onSuccess != null) onSuccess();
		}, onFailure);
	}

	public IEnumerator GenerateAndSetObjectivesInBatch(BatchPost batch, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType, bool fixupOnly, Action onSuccess, Action onFailure)
	{
		if (!GenerateObjectives(batch, objectives, coreLoopType, fixupOnly))
		{
			yield break;
		}
		yield return batch.SetObjectives(delegate ()
		{
			//choose the objectives both locally and to the server
			m_match3Objectives.ChooseObjectives(coreLoopType);
			if (onSuccess != null) onSuccess();
		}, onFailure);
	}

	public IEnumerator SetObjectives(Match3Objectives.ObjectivesSaveData objectives, Action onSuccess, Action onFailure)
	{
		Log("SetObjectives Entry");
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "SetObjectives");
		Log("SetObjectives Begin");
		yield return SetObjectivesInSyncBlock(objectives, onSuccess, onFailure);
		Log("SetObjectives Done");
		locker.Unlock();
	}

	public IEnumerator SetObjectivesInSyncBlock(Match3Objectives.ObjectivesSaveData objectives, Action onSuccess, Action onFailure)
	{
		string data = JsonUtility.ToJson(objectives);
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/objectives",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}
	}

	public bool GenerateObjectives(PlayerInventoryInterface inventory, Match3Objectives objectives, GameManager.CoreLoopTypeEnum coreLoopType, bool fixupOnly)
	{
		if (fixupOnly)
		{
			if (!Objectives.GenerateObjectivesIfNeeded(inventory, objectives))
			{
				return false;
			}
		}
		else
		{
			Objectives.GenerateNewObjective(objectives, coreLoopType);
			Objectives.GenerateObjectivesIfNeeded(inventory, objectives);
		}
		return true;
	}
	
	// Convenience functions
	public void AddEnergyBegin(float addedEnergy)
	{
		StartCoroutine(AddEnergy(addedEnergy, null, null));
	}

	public void RefreshProfileBegin()
	{
		StartCoroutine(Sync());
	}
	
	public bool CanDoDancing(GameManager.CoreLoopTypeEnum danceType)
	{
		if (DevDebugFunctions.ms_ignoreEnergy)
		{
			return true;
		}

		switch(danceType)
		{
		case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
			return Energy >= m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost;
		case GameManager.CoreLoopTypeEnum.FullDanceTraining:
			return Energy >= m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost;
		case GameManager.CoreLoopTypeEnum.FullDanceShow:
			return Energy >= m_galvodorApiGeneral.ServerInfo.energyData.showEnergyCost;
		default:
			return false;
		}
	}

	public void SetLastLogin()
	{
		DateTime UCTTimeNow = GalvodorApiGeneral.GetDeveloperServerTimeNow();
		LastLogin = UCTTimeNow.GetUnixTimestamp();
		
		// Set secure local copy at the same time if needed
		PlayerPrefs.SetInt("LastLogin", LastLogin);
	}

	public void SetLastAdvertTime()
	{
		DateTime UCTTimeNow = GalvodorApiGeneral.GetDeveloperServerTimeNow();
		LastAdvertSeen = UCTTimeNow.GetUnixTimestamp();
		
		// Set secure local copy at the same time if needed
		PlayerPrefs.SetInt("LastAdvertSeen", LastAdvertSeen);
	}

	public TimeSpan GetTimeTillEnergy(float requiredEnergy)
	{
		float energy = Energy;
		if (requiredEnergy <= energy) return new TimeSpan(0, 0, 0); // we already have the energy

		float energyToGo = requiredEnergy - energy; // amount energy we need
		float timeToEnergy = energyToGo / EnergyRechargeRate(); //time in s to get the energy
		return new TimeSpan(0, 0, Mathf.CeilToInt(timeToEnergy));
	}

	public TimeSpan GetTimeTillEnergyFull()
	{
		float energy = Energy;
		if (EnergyMax() <= energy) return new TimeSpan(0, 0, 0); // we are at max energy

		float energyToGo = EnergyMax() - energy; // amount energy we need
		float timeToEnergy = energyToGo / EnergyRechargeRate(); //time in s to get the energy
		return new TimeSpan(0, 0, Mathf.CeilToInt(timeToEnergy));
	}

	public void BeginCustomisationChange(CharacterData femaleCharacterData, CharacterData maleCharacterData)
	{
		StartCoroutine(CustomisationChangeCoroutine(femaleCharacterData, maleCharacterData));
	}

	public IEnumerator CustomisationChangeCoroutine(CharacterData femaleCharacterData, CharacterData maleCharacterData)
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "CustomisationChange");

		bool malePro = ProDancers.Instance.IsMale(PartnerProDancer);
		CharacterDataGalvodorApi apiCharacterData = new CharacterDataGalvodorApi(femaleCharacterData, maleCharacterData, malePro);
		string characterDataJson = JsonUtility.ToJson(apiCharacterData);
	
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"PUT",
			"/profiles/" + Profile + "/character",
			characterDataJson,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);

		locker.Unlock();
	}

	private void Log(string text)
	{
	}

	public IEnumerator GiveCurrency(int amount, string reason, Action onSuccess = null, Action onFailure = null)
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GiveCurrency");

		string data = "{\"amount\":" + amount.ToString() + ",\"reason\":\"" + reason+ "\"}";
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + Profile + "/giveCurrency", data, Id, Secret, Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		ProfileBlob profileBlob = operation.DeserializeResponse<ProfileBlob>();
		bool success = UpdateProfile(profileBlob);
		if (success)
		{
			if (onSuccess != null) onSuccess();
		}
		else
		{
			if (onFailure != null) onFailure();
		}

		locker.Unlock();
	}

	public IEnumerator GDPRGetToken()
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GDPRGetToken");
		string data = JsonUtility.ToJson(new GetTokenData(StoreGalvodorId, m_advertisingId));

		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/profiles/" + Profile + "/gdprtoken",
			data,
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(operation);

		TokenBlob result = operation.DeserializeResponse<TokenBlob>();

		if (result != null && result.success && result.token != string.Empty)
		{
			PlayerPrefs.SetString("token", result.token);
			PlayerPrefs.Save();
			GDPRToken = result.token;
		}
		else
		{
			GDPRToken = PlayerPrefs.GetString("token");
		}

		locker.Unlock();
	}

	public IEnumerator GDPRGetDeleteStatus()
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GDPRGetDeleteStatus");

		GalvodorApiOperation operation = m_galvodorApiAdapter.Download(
			"/gdpr/delete/status",
			Id,
			Secret,
			Profile);

		yield return StartCoroutine(operation);

		DeleteStatusBlob result = operation.DeserializeResponse<DeleteStatusBlob>();
		if (result != null && result.success)
		{
			if (result.state == "pending")			//Management portal polling frequency is (currently) limited to once every REQUEST_FREQUENCY_LIMIT (30s).
			{
				GDPRDeletionState = GDPRDeletionStateType.Pending;		//If the user logs back into the game within this time period, 'pending' will be the result of the first call below.			
			}															//The client polls the endpoint REQUEST_FREQUENCY_LIMIT seconds later to check its status. Then, 'in-progress' will be the result of this second call.
			else if (result.state == "in-progress")
			{
				GDPRDeletionState = GDPRDeletionStateType.InProgress;
			}
			else if (result.state == "complete")
			{
				GDPRDeletionState = GDPRDeletionStateType.Complete;
			}
			else
			{
				GDPRDeletionState = GDPRDeletionStateType.NotRequested;
			}


			if (result.cancellationDeadline != null)
			{
				int leftMarker = result.cancellationDeadline.IndexOf(':');		//Formatting string from server.
				int rightMarker = result.cancellationDeadline.IndexOf(':', leftMarker + 1);
				string challengingDateTime = result.cancellationDeadline.Substring(0, rightMarker);
				Debug.Log("Time without Seconds, fractions-of-seconds, or the final Z:" + challengingDateTime);
				
				DateTime outputDateTime;
				DateTime.TryParse(challengingDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out outputDateTime);

				GDPRDeletionTime = outputDateTime;
			}
		}
		else
		{
			GDPRDeletionState = GDPRDeletionStateType.NotRequested;
		}

		locker.Unlock();
	}
	
	public IEnumerator GDPRCancelDelete()
	{
		SyncBlock.Locker locker = new SyncBlock.Locker();
		yield return locker.Lock(m_syncBlock, "GDPRGetDeleteStatus");
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload(
			"POST",
			"/gdpr/delete/cancel",
			"{}",
			Id,
			Secret,
			Profile);
		
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

		DefaultSuccessBlob result = operation.DeserializeResponse<DefaultSuccessBlob>();

		if (result != null && result.success)
		{
		}
		
		locker.Unlock();
	}

	public int RemainingVIPTime()
	{
		DateTime UTCTimeNow = GameManager.GetCurrentTime();
		int TimeNow = UTCTimeNow.GetUnixTimestamp();

		return KV.VIPExpiryTime - TimeNow;
	}

	public bool IsVIP()
	{
		if (KV.VIPExpiryTime == -1)
		{
			return true;
		}

		int TimeRemaining = RemainingVIPTime();
		bool VIP = TimeRemaining > 0;

		return VIP;
	}
}
