/*
 * Runs a chat-style dilemma in which a pro dancer poses a question, the player picks a reply and a
 * reward is granted when the window closes. Start requests an engagement that yields a content
 * version and a source URL. Setup then either downloads and caches fresh JSON or loads the cached
 * copy, and SetupUnused builds the pool of unplayed dilemma indices persisted in PlayerPrefs.
 * SetupDilemmas picks one dilemma, after which SelectChoice, ContinueToReward and CloseDilemma
 * must run in that order, all reading m_selectedDilemma and m_selectedChoice. Each outcome's
 * dialogue list holds the player reply, pro reply and reward at indices 0, 1 and 2.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using DeltaDNA;
using System.Collections;
using UI.Sources;
using System.Text;
using Zenject;

[RequireComponent(typeof(I2Tags))]
public class ProDilemmaManager : MonoBehaviour
{
	/// <summary>
	/// Supplies the balances logged in AwardPrize, receives energy, gem and star grants, and gives
	/// the partner pro id checked by NameRemapCheck.
	/// </summary>
	[Inject]
	private PlayerProfile m_playerProfile;

	/// <summary>
	/// Fan rewards are granted through this leaderboard service rather than through the profile.
	/// </summary>
	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboards;

	/// <summary>
	/// Assigned in Awake, so Instance stays null until an instance has woken and then points at the
	/// most recent one.
	/// </summary>
	private static ProDilemmaManager s_instance;

	/// <summary>
	/// JsonUtility maps downloaded JSON onto these classes, so field names must match the JSON
	/// keys, starting with a top-level dilemmas array.
	/// </summary>
	[System.Serializable]
	public class DilemmaContainer
	{
		public List<Dilemmas> dilemmas;
	}

	[System.Serializable]
	public class Dilemmas
	{
		/// <summary>
		/// Zero-based pro index: the dancer id is "PRO" + (owner + 1), so owner 0 becomes PRO1
		/// before remapping.
		/// </summary>
		public int owner;
		public int id;
		public string dialogueText;
		/// <summary>
		/// Choice i is paired with outcomes[i], since the index passed to SelectChoice reads both
		/// lists.
		/// </summary>
		public List<Choices> choices;
		/// <summary>
		/// Each outcome's dialogue needs at least three entries: player reply, pro reply, then
		/// reward.
		/// </summary>
		public List<Outcomes> outcomes;
	}

	[System.Serializable]
	public class Choices
	{
		public string optionText;
	}

	[System.Serializable]
	public class Outcomes
	{
		public List<Dialogues> dialogue;
	}

	[System.Serializable]
	public class Dialogues
	{
		public string dialogueText;
		/// <summary>
		/// "F" fans, "E" energy, "G" gems, "S" stars; any other value shows no icon and grants
		/// nothing, though analytics and the award day are still recorded.
		/// </summary>
		public string rewardType;
		/// <summary>
		/// An amount for F, E and S, but an index into m_rewards for G.
		/// </summary>
		public int rewardValue;
	}

	[System.Serializable]
	public class ProRemap
	{
		/// <summary>
		/// NameRemapCheck swaps a dancer id equal to originalID for replacementID, using the first
		/// matching entry.
		/// </summary>
		public string originalID;
		public string replacementID;
	}

	/// <summary>
	/// The steps of one dilemma conversation, in the order they are shown.
	/// </summary>
	public enum TypeOfMessage
	{
		First,
		PlayerReply,
		ProReply,
		Reward
	}

	 // Sets the singleton reference
	private void Awake()
	{
	  s_instance = this;
	}

	[SerializeField] private GameObject m_DilemmaPopup;
	[SerializeField] private GameObject m_DilemmaFTUENew;
	[SerializeField] private GameObject m_DilemmaFTUEEnd;
	[SerializeField] private GameObject m_DilemmaFTUEExisting;

	/// <summary>
	/// Inspector default content, replaced wholesale when downloaded or cached JSON is found; if
	/// left null, Setup skips both parsing and SetupUnused.
	/// </summary>
	[SerializeField] private ProDilemmaManager.DilemmaContainer m_proDilemmas;
	[SerializeField] private List<ProRemap> m_proRemapsEVMERA;
	[SerializeField] private Text m_proName;
	[SerializeField] private GameObject m_proBubble;
	[SerializeField] private GameObject m_playerBubble;
	[SerializeField] private GameObject m_loading;
	[SerializeField] private GameObject m_chatPanel;
	/// <summary>
	/// Indexed by choice number, so it needs at least as many entries as any dilemma has choices.
	/// </summary>
	[SerializeField] private List<GameObject> m_choiceButtons;
	[SerializeField] private GameObject m_continueButton;
	[SerializeField] private GameObject m_okButton;
	[SerializeField] private Text m_rewardText;
	[SerializeField] private GameObject[] m_ftueObjects;
	[SerializeField] private I2Tags m_tags;
	private DynamicLocalize m_dynamicLocal;

	/// <summary>
	/// A position in m_proDilemmas.dilemmas, not a dilemma's id field; 0 is the one picked during
	/// the FTUE.
	/// </summary>
	private int m_selectedDilemma;
	private int m_selectedChoice;
	/// <summary>
	/// Gem amounts indexed by a G outcome's rewardValue; its Count also offsets the claim id for
	/// doubled gem rewards.
	/// </summary>
	public List<int> m_rewards;
	/// <summary>
	/// Cleared when a dilemma's first message is shown and set by DoubleReward; both the reward
	/// text and the grant read it.
	/// </summary>
	private bool m_doubleReward;

	/// <summary>
	/// Positions not yet played, mirrored as a comma-separated string under the ProDilemmaUnused
	/// preference.
	/// </summary>
	private List<int> m_unusedDilemmas = new List<int>();

	 public static ProDilemmaManager Instance
	 {
	   get {
			return s_instance;
		}
	 }

	void Start()
	{
		// FTUE objects appear only for a player who has not completed the dilemma FTUE, is outside
		// the store FTUE and has never been awarded a dilemma, since AwardPrize is what sets
		// LastProDilemmaDate.
		if(PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0 &&
			!FtueStoreState.IsInFTUE() &&
			PlayerPrefs.GetInt("LastProDilemmaDate", -1) == -1 &&
			m_ftueObjects != null)
		{
			foreach(var item in m_ftueObjects)
			{
				if (item != null)
				{
					item.SetActive(true);
				}
			}
		}

		// Falls back to the required I2Tags component when the inspector field is empty.
		if (m_tags == null)
		{
			m_tags = GetComponent<I2Tags>();
		}

		m_dynamicLocal = GetComponent<DynamicLocalize>();

		Engagement engagement = new Engagement("ProDilemmas");
		// Setup starts only inside this callback, so the dilemma data and unused pool are not
		// ready until the engagement response arrives.
		DDNA.Instance.RequestEngagement(engagement, (
			(response) => 
		{
			// With no response or parameters the defaults stand: version -1 and no source, so
			// Setup goes straight to the cache.
			int currentVersionNumber = -1;
			string source = null;

			object value;
			if (response != null && response.TryGetValue("parameters", out value))
			{
				var parameters = value as Dictionary<string, object>;

				value = 0;
				if (parameters.TryGetValue("versionNumber", out value))
				{
					currentVersionNumber = System.Convert.ToInt32(value);
				}

				if (parameters.TryGetValue("source", out value))
				{
					source = value.ToString();
				}
			}

			StartCoroutine(Setup(currentVersionNumber, source));
		}));
	}

	private System.Collections.IEnumerator Setup(int currentVersionNumber, string source)
	{
		bool useLastSave = true;
		string proDilemmaJSON = null;
		int savedVersionNumber = PlayerPrefs.GetInt("ProDilemmaVersion", -1);

		// Downloads only when the versions differ and a source exists; e.g. saved 3 with current 4
		// fetches, while saved 4 with current 4 reuses the cache.
		if (savedVersionNumber != currentVersionNumber && !string.IsNullOrEmpty(source))
		{
			WWW www = new WWW(source);
			yield return www;

			proDilemmaJSON = www.text;
			// The file and version are saved only after an error-free, non-empty download, so a
			// failed fetch falls back to the cache now and retries on a later launch.
			if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(proDilemmaJSON))
			{
				useLastSave = false;
				Save("ProDilemmas.json", proDilemmaJSON);
				PlayerPrefs.SetInt("ProDilemmaVersion", currentVersionNumber);
			}
		}

		if (useLastSave)
		{
			// Load returns an empty string when no cache exists, not null; an empty result is
			// not parsed.
			proDilemmaJSON = Load("ProDilemmas.json");
		}

		if (m_proDilemmas != null)
		{
			if (!string.IsNullOrEmpty(proDilemmaJSON))
			{
				// Parsing replaces the whole container; with no JSON the inspector content is
				// kept.
				m_proDilemmas = JsonUtility.FromJson<ProDilemmaManager.DilemmaContainer>(proDilemmaJSON);
			}

			SetupUnused();
		}
	}

	private void SetupUnused()
	{
		int dilemmaCount = PlayerPrefs.GetInt("ProDilemmaCount", 0);
		string unusedString = PlayerPrefs.GetString("ProDilemmaUnused", string.Empty);

		// Starts over when the stored count exceeds the current total, no list is saved, or the
		// count is 0 or 1.
		if (dilemmaCount > m_proDilemmas.dilemmas.Count ||
			string.IsNullOrEmpty(unusedString) ||
			dilemmaCount <= 1)
		{
			dilemmaCount = 1;
			unusedString = string.Empty;
		}

		if (string.IsNullOrEmpty(unusedString))
		{
			// dilemmaCount is always 1 here, so index 0 stays out of the random pool and is used
			// only by SetupDilemmas during the FTUE; with 5 dilemmas the list becomes "1,2,3,4".
			for (int i = dilemmaCount; i < m_proDilemmas.dilemmas.Count; i++)
			{
				if (!string.IsNullOrEmpty(unusedString))
				{
					unusedString += ",";
				}

				unusedString += i.ToString();
			}
		}

		// Records the current total for the size check above on the next run.
		PlayerPrefs.SetInt("ProDilemmaCount", m_proDilemmas.dilemmas.Count);
		PlayerPrefs.SetString("ProDilemmaUnused", unusedString);

		string[] unusedS = unusedString.Split(',');
		foreach (var uS in unusedS)
		{
			int unused = -1;
			int.TryParse(uS, out unused);

			if (unused != -1)
			{
				m_unusedDilemmas.Add(unused);
			}
		}
	}

	/// <summary>
	/// choosenDilemma is a position in m_unusedDilemmas, not a dilemma index; the remaining entries
	/// are saved in their current order.
	/// </summary>
	private void RemoveUnused(int choosenDilemma)
	{
		m_unusedDilemmas.RemoveAt(choosenDilemma);
		PlayerPrefs.SetInt("ProDilemmaCount", m_unusedDilemmas.Count);

		string unusedString = string.Empty;
		for (int i = 0; i < m_unusedDilemmas.Count; i++)
		{
			if (!string.IsNullOrEmpty(unusedString))
			{
				unusedString += ",";
			}

			unusedString += m_unusedDilemmas[i].ToString();
		}

		// Removing the last entry makes SetupUnused refill the pool from the dilemma data.
		if (string.IsNullOrEmpty(unusedString))
		{
			SetupUnused();
		}

		PlayerPrefs.SetString("ProDilemmaUnused", unusedString);
	}

	public void SetupDilemmas()
	{
		 if (m_proDilemmas != null)
		 {
			// Dilemma 0 is forced while the dilemma FTUE flag is unset or the store FTUE has not
			// passed its ProDilemma stage; otherwise a random unplayed one is drawn and removed
			// from the pool.
			if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0 || FtueStoreState.Instance.getSuperState() <= FtueStoreState.FTUEState.ProDilemma)
			{
				m_selectedDilemma = 0;
			}
			else if(m_unusedDilemmas.Count > 0)
			{
				// The int overload excludes the upper bound, so selected is always a valid
				// position; an empty pool keeps the previous m_selectedDilemma.
				int selected = UnityEngine.Random.Range(0, m_unusedDilemmas.Count);
				m_selectedDilemma = m_unusedDilemmas[selected];
				RemoveUnused(selected);
			}

			// For example, owner 2 gives PRO3, which may then be remapped or replaced by ALONZO.
			string proDancer = "PRO" + (m_proDilemmas.dilemmas[m_selectedDilemma].owner + 1).ToString();
			proDancer = NameRemapCheck(proDancer);

			m_proName.text = ProDancers.Instance.GetProDancer(proDancer).m_name;

			SetupMessage(ProDilemmaManager.TypeOfMessage.First);
			SetupOptions();
		 }
	}

	private string SetupText(string message)
	{
		message = m_dynamicLocal.ParseAndTranslate(message);
		return DynamicLocalize.ReplaceVariables(message, m_tags);
	}

	private void SetupMessage(ProDilemmaManager.TypeOfMessage messageType)
	{
		 // Each branch creates its bubble under the chat panel and resets local scale and
		 // rotation, since setting transform.parent keeps the world transform and can leave the
		 // bubble scaled or rotated.
		 if (messageType == TypeOfMessage.First)
		 {
			// Each new dilemma starts undoubled, so DoubleReward only counts when called after
			// this.
			m_doubleReward = false;

			GameObject chatBubble = GameObject.Instantiate(m_proBubble);
			chatBubble.transform.parent = m_chatPanel.transform;

			chatBubble.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			chatBubble.GetComponent<RectTransform>().localRotation = Quaternion.identity;

			string message = SetupText(m_proDilemmas.dilemmas[m_selectedDilemma].dialogueText);

			string proDancer = "PRO" + (m_proDilemmas.dilemmas[m_selectedDilemma].owner + 1).ToString();
			proDancer = NameRemapCheck(proDancer);
			chatBubble.GetComponent<DilemmaBubble>().SetupPro(message, ProDancers.Instance.GetProDancer(proDancer).m_proImage);

			SetupOptions();
		 }
		 else if (messageType == ProDilemmaManager.TypeOfMessage.PlayerReply)
		 {
			GameObject chatBubble = GameObject.Instantiate(m_playerBubble);
			chatBubble.transform.parent = m_chatPanel.transform;

			chatBubble.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			chatBubble.GetComponent<RectTransform>().localRotation = Quaternion.identity;

			// The player's reply is dialogue 0 of the chosen outcome.
			string message = SetupText(m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[0].dialogueText);

			var dilemmaBubble = chatBubble.GetComponent<DilemmaBubble>();
			chatBubble.GetComponent<DilemmaBubble>().SetupPlayer(message);

			// The pro's answer waits until this bubble finishes typing.
			StartCoroutine(WaitForText(dilemmaBubble));
		 }
		 else if (messageType == ProDilemmaManager.TypeOfMessage.ProReply)
		 {
			GameObject chatBubble = GameObject.Instantiate(m_proBubble);
			chatBubble.transform.parent = m_chatPanel.transform;

			chatBubble.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			chatBubble.GetComponent<RectTransform>().localRotation = Quaternion.identity;

			// The pro's answer is dialogue 1.
			string message = SetupText(m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[1].dialogueText);

			string proDancer = "PRO" + (m_proDilemmas.dilemmas[m_selectedDilemma].owner + 1).ToString();
			proDancer = NameRemapCheck(proDancer);
			chatBubble.GetComponent<DilemmaBubble>().SetupPro(message, ProDancers.Instance.GetProDancer(proDancer).m_proImage);
		 }
		 else if (messageType == ProDilemmaManager.TypeOfMessage.Reward)
		 {
			// The reward is dialogue 2; its text is localized, then the icon tag and the amount
			// are appended.
			string rewardType = m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[2].rewardType;
			int rewardValue = m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[2].rewardValue;

			string message = m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[2].dialogueText;
			message = SetupText(message);

			message += "\n\n";

			if (rewardType == "F")
			{
				message += "<FANS IMAGE>";
				// Shown fans are rank-scaled; doubling after scaling gives the same total as
				// AwardPrize, which doubles first.
				rewardValue = ScaleFans(rewardValue);
			}
			else if (rewardType == "E")
			{
				message += "<ENERGY IMAGE>";
			}
			else if (rewardType == "G")
			{
				message += "<COINSYMBOL>";

				// rewardValue is an index here; e.g. 1 with m_rewards {5, 10} shows 10, or 20 when
				// doubled.
				rewardValue = m_rewards[rewardValue];
			}
			else if (rewardType == "S")
			{
				message += "<STARS IMAGE>";
			}

			if (m_doubleReward)
			{
				rewardValue *= 2;
			}

			message += " " + rewardValue.ToString();

			TextWithIcon.m_currentlyPopulatingDynamicText = m_rewardText.GetComponent<TextWithIcon>();
			m_rewardText.text = m_tags.OnModifyLocalization(message);
			m_rewardText.GetComponent<TextWithIcon>().OnModifyLocalization();
		 }
	}

	private int ScaleFans(int rewardValue)
	{
		// Multiplies by rank index: 2 gives ×3, 3 gives ×20, 4 or higher gives ×22, and lower
		// ranks are unchanged; e.g. 50 fans at rank 3 become 1000.
		if (FansManager.Instance.GetCurrentRank().m_index == 2)
		{
			rewardValue *= 3;
		}
		else if (FansManager.Instance.GetCurrentRank().m_index == 3)
		{
			rewardValue *= 20;
		}
		else if (FansManager.Instance.GetCurrentRank().m_index >= 4)
		{
			rewardValue *= 22; // Step back due to X2 etc
		}
		return rewardValue;
	}

	public void DoubleReward()
	{
		// Must be set before ContinueToReward for the shown amount to reflect it; AwardPrize reads
		// it on close.
		m_doubleReward = true;
	}

	private void AwardPrize()
	{
		// Reads dialogue 2 again so the grant matches the shown reward, then logs analytics and
		// stamps the award day.
		string rewardType = m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[2].rewardType;
		int rewardValue = m_proDilemmas.dilemmas[m_selectedDilemma].outcomes[m_selectedChoice].dialogue[2].rewardValue;

		Dictionary<string, object> analytics = new Dictionary<string, object>()
		{
			{"dilemma", m_proDilemmas.dilemmas[m_selectedDilemma].id},
			{"dilemmaChoice", m_selectedChoice}
		};

		if (rewardType == "F")
		{
			if (m_doubleReward)
			{
				rewardValue *= 2;
			}

			analytics.Add("fans_in", ScaleFans(rewardValue));
			// Fan and gem balances are logged as the current balance plus the amount, while energy
			// and star balances are logged as read before the grant call.
			analytics.Add("fans_balance", m_playerProfile.Fans + ScaleFans(rewardValue));
			analytics.Add("gem_balance", m_playerProfile.HardCurrency);

			m_galvodorApiLeaderboards.AddFansBegin(ScaleFans(rewardValue), "proDilemma", false);
		}
		else if (rewardType == "E")
		{
			if (m_doubleReward)
			{
				rewardValue *= 2;
			}

			analytics.Add("energy_in", rewardValue);
			analytics.Add("energy_balance", m_playerProfile.Energy);

			m_playerProfile.AddEnergyBegin(rewardValue);
		}
		else if (rewardType == "G")
		{
			int double2 = m_doubleReward ? 2 : 1;

			analytics.Add("gems_in", m_rewards[rewardValue] * double2);
			analytics.Add("gem_balance", m_playerProfile.HardCurrency + (m_rewards[rewardValue] * double2));

			analytics.Add("fans_balance", m_playerProfile.Fans);

			// Doubled gems use a separate claim id offset by m_rewards.Count; with three rewards,
			// index 1 claims ProDilemma1 normally and ProDilemma4 when doubled.
			if (m_doubleReward)
			{
				rewardValue += m_rewards.Count;
			}

			string reward = "ProDilemma" + rewardValue.ToString();
			m_playerProfile.ClaimReward(reward);
		}
		else if (rewardType == "S")
		{
			if (m_doubleReward)
			{
				rewardValue *= 2;
			}

			analytics.Add("stars", rewardValue);
			analytics.Add("stars_balance", m_playerProfile.Stars);

			BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.AddStars(rewardValue));
		}

		AnalyticsManager.Instance.SendAnalytics("proDilemma", analytics);

		// add KVs
		Dictionary<string, object> kvs = new Dictionary<string, object> {{ "LastProDilemma", GameManager.GetCurrentTime().DayOfYear }};
		// The award day of year is stored both in the profile's key-values and locally; the local
		// value marks the player as past the first dilemma in Start and OpenDilemma.
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, kvs));

		PlayerPrefs.SetInt("LastProDilemmaDate", GameManager.GetCurrentTime().DayOfYear);
	}

	public void ContinueToReward()
	{
		SetupMessage(ProDilemmaManager.TypeOfMessage.Reward);
		m_okButton.SetActive(true);
	}

	public void ShowFTUEEnd()
	{
		// Runs once: CompleteDilemmaFTUE sets the flag, so later calls do nothing.
		if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0)
		{
			GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);
			m_DilemmaFTUEEnd.SetActive(true);
			CompleteDilemmaFTUE();
		}
	}

	public void CompleteDilemmaFTUE()
	{
		if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0)
		{
			PlayerPrefs.SetInt("ProDilemmaFTUE", 1);
		}
	}

	 /// <summary>
	 /// Polls each frame until the player bubble finishes typing, pauses 0.5 s, shows the pro's
	 /// typing indicator for 1.5 s, then posts the pro reply and shows Continue.
	 /// </summary>
	 private IEnumerator WaitForText(DilemmaBubble chatBubble)
	 {
		// Requires a TeleTypeText under the bubble; the loop ends only when CheckForComplete
		// returns true.
		while (!chatBubble.GetComponentInChildren<TeleTypeText>().CheckForComplete())
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		GameObject loadingBubble = GameObject.Instantiate(m_loading);
		loadingBubble.transform.parent = m_chatPanel.transform;

		loadingBubble.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
		loadingBubble.GetComponent<RectTransform>().localRotation = Quaternion.identity;

		string proDancer = "PRO" + (m_proDilemmas.dilemmas[m_selectedDilemma].owner + 1).ToString();
		proDancer = NameRemapCheck(proDancer);
		loadingBubble.GetComponent<DilemmaBubble>().SetupLoading(ProDancers.Instance.GetProDancer(proDancer).m_proImage);

		yield return new WaitForSeconds(1.5f);

		Destroy(loadingBubble);

		SetupMessage(ProDilemmaManager.TypeOfMessage.ProReply);
		m_continueButton.SetActive(true);
	 }

	 private void SetupOptions()
	 {
		// Activates one button per choice and localizes its label; extra buttons are left as they
		// are until CloseDilemma hides every button.
		for (int i=0; i < m_proDilemmas.dilemmas[m_selectedDilemma].choices.Count; i++)
		{
			if (m_choiceButtons[i] != null)
			{
				m_choiceButtons[i].SetActive(true);
				m_choiceButtons[i].GetComponentInChildren<DynamicLocalize>().ParseAndTranslate(m_proDilemmas.dilemmas[m_selectedDilemma].choices[i].optionText);
			}
		}
	 }

	 public void I2SubstituteIcon(string variable, StringBuilder builder)
	 {
		// Appends the translation of the tag variable to the localization output.
		string a = DynamicLocalize.Translate(variable, m_tags);
		builder.Append(a);
	 }

	 public void SelectChoice(int choice)
	 {
		// choice selects both the player's reply text and the outcome, so it must be below the
		// outcomes count.
		m_selectedChoice = choice;
		SetupMessage(ProDilemmaManager.TypeOfMessage.PlayerReply);
	 }

	 public void OpenDilemma()
	 {
		// Store FTUE takes priority; a player who has neither finished the dilemma FTUE nor ever
		// been awarded a dilemma gets the existing-player intro, and everyone else gets the
		// regular popup.
		if (FtueStoreState.IsInFTUE())
		{
			m_DilemmaFTUENew.SetActive(true);
		}
		else if (PlayerPrefs.GetInt("ProDilemmaFTUE", 0) == 0 &&
			PlayerPrefs.GetInt("LastProDilemmaDate", -1) == -1)
		{
			m_DilemmaFTUEExisting.SetActive(true);
		}
		else
		{
			m_DilemmaPopup.SetActive(true);
		}
	 }

	 public void CloseDilemma(GameObject window)
	 {
		// The reward is granted here, so closing the window is what claims it; the chat and
		// buttons are then cleared for the next dilemma.
		AwardPrize();

		foreach (Transform chat in m_chatPanel.transform)
		{
			GameObject.Destroy(chat.gameObject);
		}

		foreach (Transform chat in m_chatPanel.transform)
		{
			GameObject.Destroy(chat.gameObject);
		}

		for (int i = 0; i < m_choiceButtons.Count; i++)
		{
			m_choiceButtons[i].SetActive(false);
		}

		window.SetActive(false);
	 }

	private static void Save(string name, string data)
	{
		// Overwrites any earlier cache file.
		string destination = Path.Combine(Application.persistentDataPath, name);
		File.WriteAllText(destination, data);
	}

	private static string Load(string name)
	{
		string destination = Path.Combine(Application.persistentDataPath, name);
		if (File.Exists(destination))
		{
			return File.ReadAllText(destination);
		}

		return string.Empty;
	}

	/// <summary>
	/// Applies at most one remap, then replaces the result with ALONZO if it equals the player's
	/// partner pro id; e.g. PRO2 remapped to PRO5, when PRO5 is the partner, yields ALONZO.
	/// </summary>
	private string NameRemapCheck(string proDancer)
	{
		if (m_proRemapsEVMERA != null)
		{for (int i = 0; i < m_proRemapsEVMERA.Count; i++)
			{
				if (proDancer == m_proRemapsEVMERA[i].originalID)
				{
					proDancer = m_proRemapsEVMERA[i].replacementID;
					break;
				}
			}
		}

		if (proDancer == m_playerProfile.PartnerProDancer.m_id)
		{
			proDancer = "ALONZO";
		}

		return proDancer;
	}

	public void I2DancerNames(string variable, StringBuilder builder)
	{
		// PRODANCERn is zero-based and resolves to dancer PRO(n+1) with no remapping, so
		// PRODANCER0 gives PRO1's name; an unmatched variable appends nothing.
		for (int i = 0; i < ProDancers.Instance.GetNumberOfProDancers(); i++)
		{
			if (string.Equals(variable, "PRODANCER" + i.ToString()))
			{
				builder.Append(ProDancers.Instance.GetProDancer("PRO" + (i + 1).ToString()).m_name);
				break;
			}
		}
	}
}
