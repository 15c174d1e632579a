/*
 * Validates, screens and stores the player's display name. Start builds a profanity list for the
 * current language. SubmitName checks the typed name against it and against length and same-name
 * rules, then either shows one error object or hides the overlay and, for button presses, runs the
 * confirm actions. PayForName saves a first name for free or routes a rename through the purchase
 * panels, whose success callback applies a pending gender change before SetName writes the name
 * locally, to the backend and to the leaderboard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;
using FullInspector;

public class PlayerNameScript : BaseBehavior
{
	[Inject]
    private PlayerProfile m_playerProfile;

	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[SerializeField] private GameObject m_overlay;
	[SerializeField] private GameObject m_confirmButtonObj;
	[SerializeField] private InputField m_inputField;
	[SerializeField] private GameObject m_tooShortError;
	[SerializeField] private GameObject m_notAllowedError;
	[SerializeField] private GameObject m_sameNameError;
	[SerializeField] private Text m_playerNameBox;
	[SerializeField] private ProfanityFile[] m_profanityFiles;
	[SerializeField] private LeaderboardCharacterManager m_leaderboardManager;
	[SerializeField] private UnityEvent[] m_onConfirmActions;
	[SerializeField] private Animator m_moveAnim;
	[SerializeField] private PlayerGenderScript m_playerGenderScript;

	[SerializeField] private bool m_checkNameOnSceneTransitionIn = true;
	[SerializeField] private bool m_setNameOnSceneTransitionIn = true;

	/// <summary>
	/// Set only by ButtonSubmitName, so names submitted from the field's end-edit listener are
	/// validated without running the confirm actions.
	/// </summary>
	bool m_ButtonPress = false;

	private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();


	[Serializable]
	public struct ProfanityFile
	{
		public TextAsset file;
		public string language;
	}

	private enum ProfanityType
	{
		Exact,
		BeginsWith,
		EndsWith,
		Contains
	}

	private struct Profanity
	{
		public ProfanityType type;
		public string profanity;
	}
	
	private Profanity[] m_profanities;
    
    private void OnEnable() 
    {
        m_inputField.onValueChanged.AddListener(OnInputFieldValueChanged);

    }
    private void OnDisable() 
    {
        m_inputField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
    }

	private void Start() 
	{
		string language = I2.Loc.LocalizationManager.CurrentLanguageCode;
		bool gotProfanity = false;
		// Matching ignores case; if several files share the language, each extraction replaces the
		// last, so the final match is used.
		foreach (ProfanityFile file in m_profanityFiles)
		{
			if (String.Equals(file.language, language, StringComparison.OrdinalIgnoreCase))
			{
				gotProfanity = true;
				ExtractProfanities(file.file.text);
			}
		}
		if (!gotProfanity)
		{
			// Falls back to the first file, which requires the array to have at least one entry.
			ExtractProfanities(m_profanityFiles[0].file.text);
		}
	}

	private void ExtractProfanities(string source)
	{
		//sanitise for differently encoded line endings, then split into lines
		string[] profanitiesToSplit = source.Replace("\r\n", "\n").Replace("\r", "\n").ToLower().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		m_profanities = new Profanity[profanitiesToSplit.Length];
		for (int i = 0; i < profanitiesToSplit.Length; i++)
		{
			string profanity = profanitiesToSplit[i];

			// A leading and/or trailing '*' sets the match mode and is stripped: "*ab*" gives
			// Contains "ab", "*ab" EndsWith, "ab*" BeginsWith, and plain "ab" Exact.
			ProfanityType type = ProfanityType.Exact;
			if (profanity.StartsWith("*"))
			{
				if (profanity.EndsWith("*"))
				{
					type = ProfanityType.Contains;
					profanity = profanitiesToSplit[i].Substring(1, profanity.Length - 2);
				}
				else
				{
					type = ProfanityType.EndsWith;
					profanity = profanitiesToSplit[i].Substring(1, profanity.Length - 1);
				}
			}
			else if (profanitiesToSplit[i].EndsWith("*"))
			{
				type = ProfanityType.BeginsWith;
				profanity = profanitiesToSplit[i].Substring(0, profanity.Length - 1);
			}
			m_profanities[i].type = type;
			m_profanities[i].profanity = profanity;
		}
	}

	void OnSceneTransitionIn()
	{
		// The overlay starts visible and is hidden below once a stored name exists or checking is
		// turned off.
		m_overlay.SetActive(true);

		var name = m_playerProfile.PlayerName;
		if (String.IsNullOrEmpty(name) && m_checkNameOnSceneTransitionIn)
		{
			//Show input pannel if we don't get a name
			m_inputField.onEndEdit.AddListener((string val) => { SubmitName(); });
			if (m_setNameOnSceneTransitionIn)
			{
				m_playerNameBox.text = "You";
			}
		}
		else
		{
			m_overlay.SetActive(false);
			if (m_setNameOnSceneTransitionIn)
			{
				m_playerNameBox.text = m_playerProfile.PlayerName;
			}
		}
	}

	public void ButtonSubmitName()
	{
		m_ButtonPress = true;
		SubmitName();
	}

	public void SubmitName()
	{
		// Trimming means a name made only of spaces becomes empty.
		string submittedName = m_inputField.text.Trim();

		string playerPrefsName = PlayerPrefs.GetString("PlayerName", string.Empty);

		// Exact mode checks each space-separated word, and a match replaces the name with the
		// "*****" marker that the switch below reports as not allowed.
		if (ContainsProfanity(submittedName, true))
		{
			submittedName = "*****";
			m_inputField.text = submittedName;
		}
		if(string.IsNullOrEmpty(submittedName)){
			submittedName = string.Empty;
		}

		switch (submittedName)
		{
			case "":
				// An empty name counts as too short during the first-time flow or when no gender
				// change is pending. Otherwise it lets a player keep the current name.
				if (FtueStoreState.IsInFTUE() || m_playerGenderScript.PendingGender() != ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
				{
					m_tooShortError.SetActive(true);
					m_notAllowedError.SetActive(false);
					m_sameNameError.SetActive(false);
				}
				else
				{
					m_tooShortError.SetActive(false);
					m_notAllowedError.SetActive(false);
					m_sameNameError.SetActive(false);
					//Hide input panel / change name now the name is validated
					m_overlay.SetActive(false);
					if (m_ButtonPress == true)
					{
						foreach (UnityEvent action in m_onConfirmActions)
						{
							action.Invoke();
						}
						m_overlay.SetActive(false);
						m_ButtonPress = false;
					}
				}
				break;

			// A lone apostrophe is reported as too short.
			case " ":
			case "'":
				m_tooShortError.SetActive(true);
				m_notAllowedError.SetActive(false);
                m_sameNameError.SetActive(false);
				break;

			case "*****":
				m_notAllowedError.SetActive(true);
				m_tooShortError.SetActive(false);
                m_sameNameError.SetActive(false);
				break;

			default:
            // Reusing the stored name, ignoring case, is refused only outside the first-time flow
            // and when no gender change is pending, so a rename that only changes gender may keep
            // the name.
            if (submittedName.Equals(playerPrefsName, StringComparison.OrdinalIgnoreCase) && !FtueStoreState.IsInFTUE() && m_playerGenderScript.PendingGender() != ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
                {
                    m_sameNameError.SetActive(true);
                    m_tooShortError.SetActive(false);
                    m_notAllowedError.SetActive(false);
                }
                else
                {
                    m_tooShortError.SetActive(false);
                    m_notAllowedError.SetActive(false);
                    m_sameNameError.SetActive(false);
                    //Hide input panel / change name now the name is validated
                    m_overlay.SetActive(false);
                    // Only button presses run the confirm actions, and the flag is cleared so the
                    // next end-edit does not inherit it.
                    if (m_ButtonPress == true)
                    {
                        foreach (UnityEvent action in m_onConfirmActions)
                        {
                            action.Invoke();
                        }
                        m_overlay.SetActive(false);
                        m_ButtonPress = false;
                    }
                }
				break;
		}
	}

	public void PayForName(GameObject panelDataObject)
	{
		// No saved name means this is the first naming, which is free; later names cost renameCost
		// through the purchase panels.
		if (String.IsNullOrEmpty(PlayerPrefs.GetString("PlayerName")))
		{
			SetName();
		}
		else
		{
			// Binds the three panel accessors to the given object before Purchase shows them.
			m_buyConfirmation.SetFromObjectContainingPanelData(panelDataObject);
			m_notEnoughCurrency.SetFromObjectContainingPanelData(panelDataObject);
			m_purchaseFailed.SetFromObjectContainingPanelData(panelDataObject);
			PurchasePanelsHelper purchasePanelsHelper = PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, m_galvodorApiGeneral.ServerInfo.renameCost, false, false, true, MakePurchase, "re-name");
		}
	}

	private bool MakePurchase()
	{
		bool successful = false;
		m_playerProfile.StartCoroutine(m_playerProfile.PurchaseRename
		(
			() => 
			{
				m_playerGenderScript.ChangeGender();
				SetName();
				successful = true;
			},
			() => 
			{
				var purchasePanelsHelper = PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed, m_galvodorApiGeneral.ServerInfo.renameCost);                    
			}
		));
		return successful;
	}

	public void SetName()
	{
		string oldName = m_playerProfile.PlayerName;

		// Nothing is written when the field is empty or equals the profile name, and the
		// leaderboard then gets the current profile name.
		if (!string.IsNullOrEmpty(m_inputField.text) && m_playerProfile.PlayerName != m_inputField.text)
		{
			// oldName now holds the entered name, so the leaderboard below shows the new one.
			oldName = m_inputField.text;
			PlayerPrefs.SetString("PlayerName", m_inputField.text);
			PlayerPrefs.Save();
			m_playerNameBox.text = m_inputField.text;
			//Notify backend of new name
			m_playerProfile.StartCoroutine(m_playerProfile.SetPlayerName(m_inputField.text, ProcessDone));
		}

		if(m_leaderboardManager != null)
		{
			m_leaderboardManager.SetPlayerName(oldName);
		}
	}

	public bool ContainsProfanity(string s, bool exact)
	{
		// Entries are stored lowercase, so lowering the input makes matching case-insensitive.
		string search = s.ToLower();
		// Non-exact mode ignores each entry's type and tests it as a substring of the whole
		// string.
		if (!exact)
		{
			foreach (var profanity in m_profanities)
			{
				if (search.Contains(profanity.profanity))
				{
					return true;
				}
			}
			return false;
		}
		// Exact mode splits on single spaces and applies each entry's own rule per word: with
		// "ab*", the word "abcd" matches but "xabc" does not.
		string[] words = search.Split(" "[0]);
		foreach (var word in words)
		{
			foreach (var profanity in m_profanities)
			{
				switch (profanity.type)
				{
					case ProfanityType.Exact:
					{
						if (word == profanity.profanity)
						{
							return true;
						}

						break;
					}
					case ProfanityType.BeginsWith:
					{
						if (word.StartsWith(profanity.profanity))
						{
							return true;
						}

						break;
					}
					case ProfanityType.EndsWith:
					{
						if (word.EndsWith(profanity.profanity))
						{
							return true;
						}

						break;
					}
					case ProfanityType.Contains:
					{
						if (word.Contains(profanity.profanity))
						{
							return true;
						}
						break;
					}
				}
			}
		}
		return false;
	}


	private void ProcessDone()
	{
		var eventParams = new Dictionary<string, object>()
		{
			{ "name", m_inputField.text }
		};
		// Reads the field when ProcessDone is invoked, so the event reports whatever text the
		// field holds at that moment.
		AnalyticsManager.Instance.SendAnalytics("nameCharacter", eventParams);
	}

    public void OnInputFieldValueChanged(string value)
    {
        // The confirm button shows only while the field has text.
        m_confirmButtonObj.SetActive(!string.IsNullOrEmpty(value));
    }

	//Move Panel if keyboard appears
	public void MoveInputPanel()
	{
		m_moveAnim.SetBool("Move", true);
	}

	private void Update()
	{
		//Check if keyboard is active
		if(TouchScreenKeyboard.visible == true){
			// Sets the Move flag every frame the keyboard is visible; nothing here sets it back to
			// false.
			MoveInputPanel();
		}
	}

	public void SetTextCost(string variable, System.Text.StringBuilder builder)
	{
		// The variable name is ignored, and the current server rename cost is appended.
		builder.Append(m_galvodorApiGeneral.ServerInfo.renameCost.ToString());
	}
}
