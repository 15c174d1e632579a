/*
 * Handles the player's gender choice, stored indirectly as the pro dancer chosen as partner: the
 * player counts as male when the partner is not. SetMale applies a choice at once. SetChangeGender
 * only records a pending choice and updates the buttons, and ChangeGender later applies it by
 * swapping the partner, moving pro dancer features between the two characters and refreshing
 * names, leaderboard and shop bundle. Both apply paths send a "genderCharacter" analytics event
 * and mark the GenderSet key value.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

public class PlayerGenderScript: MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;
	[Inject]
	private PlayerInventory m_playerInventory;
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[SerializeField] private LeaderboardCharacterManager m_leaderboardManager;
	[SerializeField] private Button m_maleButton;
	[SerializeField] private Button m_femaleButton;
	[SerializeField] private GameObject m_NTUEPopup;
	private bool m_isMale;

	private void OnEnable() 
	{
		// Outside the first-time flow, the pending choice starts as the opposite of the partner's
		// gender. The prompt opens when the profile's GenderSet key value is false.
		if(!FtueStoreState.IsInFTUE())
		{
			m_isMale = !ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
			SetButtonState();
			//If KV missing (and NTUE) show dance partner select screen 
			if(m_NTUEPopup != null)
			{
				if(!m_playerProfile.KV.GenderSet)
				{
					m_NTUEPopup.SetActive(true);
				}
			}
		}
	}

	public void SetMale(bool isMale)
	{
		// A male player gets the "ALIANA" pro dancer as partner, otherwise "ALONZO".
		string proDancer = "ALONZO";
		if (isMale)
		{
			proDancer = "ALIANA";
		}
		ProDancers.ProDancer newProDancer = ProDancers.Instance.GetProDancer(proDancer);
		m_playerProfile.PartnerCharacterID = newProDancer.m_id;

		// Updates the localisation global so texts naming the pro dancer show the new partner.
		I2Tags.SetGlobalVariable("PRO_DANCER_NAME", newProDancer.m_name);

		//Analytics
		Dictionary<string, object> genderEvent = new Dictionary<string, object>()
		{
			{ "gender", isMale ? "MALE" : "FEMALE" }
		};
		AnalyticsManager.Instance.SendAnalytics("genderCharacter", genderEvent);

		SetKV();
	}

	public void SetChangeGender(bool isMale)
	{
		m_isMale = isMale;

		SetButtonState();
	}

	public bool PendingGender()
	{
		return m_isMale;
	}

	public void ChangeGender()
	{
		// A pending choice equal to the partner's gender means the player is switching; otherwise
		// only SetKV runs below.
		if (m_isMale == ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
		{
			string proDancer = "ALONZO";
			if (m_isMale)
			{
				proDancer = "ALIANA";
			}
			ProDancers.ProDancer newProDancer = ProDancers.Instance.GetProDancer(proDancer);
			m_playerProfile.PartnerCharacterID = newProDancer.m_id;

			ProDancers.Instance.UpdateCurrentProDancerAbilities (m_playerProfile, m_galvodorApiGeneral, m_playerInventory, newProDancer, false);

			CharacterData male = m_playerProfile.MaleCharacter;
			CharacterData female = m_playerProfile.FemaleCharacter;

			// The new partner's character receives the pro dancer features, and the player's
			// character has them removed using the default data for its side. Both then go to
			// BeginCustomisationChange in (female, male) order.
			if(m_isMale)
			{
				ProDancers.Instance.FillInProDancerFeatures (newProDancer, ref female);
				CharacterData defaultPartnerCharacterData = m_playerProfile.GetDefaultPartnerCharacterData ();
				ProDancers.Instance.RemoveProDancerFeatures(ref male, ref defaultPartnerCharacterData, true);
				m_playerProfile.BeginCustomisationChange (female, male);
			}
			else
			{
				ProDancers.Instance.FillInProDancerFeatures(newProDancer, ref male);
				CharacterData defaultPlayerCharacterData = m_playerProfile.GetDefaultCharacterData ();
				ProDancers.Instance.RemoveProDancerFeatures(ref female, ref defaultPlayerCharacterData, false);
				m_playerProfile.BeginCustomisationChange (female, male);
            }

			I2Tags.SetGlobalVariable ("PRO_DANCER_NAME", newProDancer.m_name);

			if (m_leaderboardManager != null)
			{
				m_leaderboardManager.UpdatePlayerCharacterData();
			}

			//Check tree bundle is still valid (contains male/female specific clothing parts that may cause the player to clip)
			ShopManager.GetInstance().CheckValidBundle();
            //Analytics
			Dictionary<string, object> genderEvent = new Dictionary<string, object>()
			{
				{ "gender", m_isMale ? "MALE" : "FEMALE" }
			};
            AnalyticsManager.Instance.SendAnalytics("genderCharacter", genderEvent);
		}
		// Runs even when nothing changed, so every call marks the GenderSet flag.
		SetKV();
	}

	private void SetButtonState()
	{
		// The button for the current choice is disabled, so only the other option can be pressed.
		if(m_isMale)
		{
			if(m_maleButton != null)
				m_maleButton.interactable = false;
			if(m_femaleButton != null)
				m_femaleButton.interactable = true;
		}
		else
		{
			if(m_maleButton != null)
				m_maleButton.interactable = true;
			if(m_femaleButton != null)
				m_femaleButton.interactable = false;
		}
	}
	public void SetKV()
	{
		PlayerPrefs.SetInt("GenderSet", 1);
		var keyValues = new Dictionary<string, object>()
		{
			{ "GenderSet", true }
		};
		// Sends the key value to the profile through a coroutine run on a separate singleton
		// runner, with null callbacks.
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, keyValues));
	}
}
