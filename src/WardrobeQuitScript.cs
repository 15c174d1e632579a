/*
 * Saves the edited female and male characters and then runs the after-save events. SaveAndQuit
 * reads both characters from the customisation components, and BeginSaveAndQuit takes them
 * directly. Both start the same coroutine, which swaps out female clothing the player does not own
 * and waits on the profile's customisation coroutine only when something changed. In the Wardrobe
 * location it also sends an exitWardrobe analytics event before firing the events. quitInProgress
 * blocks a second start and is cleared only in OnEnable, so a component that has quit must be
 * disabled and re-enabled before it can save again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using I2.Loc;

public class WardrobeQuitScript : MonoBehaviour 
{
	[Inject] PlayerProfile m_playerProfile;
	[Inject] PlayerInventory m_playerInventory;
	[Inject] private GalvodorApiAdapter m_galvodorApiAdapter;
	[Inject]
	AnalyticsHelper m_analyticsHelper;

	[SerializeField]
	CharacterCustomisation m_maleCharCustomisation;
	[SerializeField]
	CharacterCustomisation m_femaleCharCustomisation;

	[SerializeField]
	UnityEngine.Events.UnityEvent m_eventsAfterCostumeSave;

	public enum ScriptLocation 
	{
		Wardrobe = 0,
		CostumeDesigner
	}

	[SerializeField]
	ScriptLocation m_scriptLocation = ScriptLocation.Wardrobe;

	bool quitInProgress = false;

	void OnEnable()
	{
		quitInProgress = false;
	}

	public void SaveAndQuit()
	{
		if( quitInProgress == false )
		{
			// With no female customisation assigned, nothing is saved and the after-save events
			// fire at once; quitInProgress stays false in that case.
			if (m_femaleCharCustomisation == null) 
			{
				if (m_eventsAfterCostumeSave != null)
				{
					m_eventsAfterCostumeSave.Invoke ();
				}

				return;
			}
					
			StartCoroutine( SaveCharacterDataAndSwitchScene( m_femaleCharCustomisation.m_currentCharacterInfo, m_maleCharCustomisation.m_currentCharacterInfo ) );
		}
	}


	public void BeginSaveAndQuit( CharacterData femaleCharacterData, CharacterData maleCharacterData )
	{
		if( quitInProgress == false )
		{
			StartCoroutine( SaveCharacterDataAndSwitchScene( femaleCharacterData, maleCharacterData ) );
		}
	}


	private IEnumerator SaveCharacterDataAndSwitchScene( CharacterData femaleCharacterData, CharacterData maleCharacterData )
	{
		int isChange = 0;
		// Set before the first yield so that clicks arriving while the save is running are
		// ignored.
		quitInProgress = true;

		// revert clothes not in inventory
		if( m_playerInventory.Items.ContainsKey( femaleCharacterData.clothingId ) == false )
		{
			femaleCharacterData.clothingId = m_playerProfile.FemaleCharacter.clothingId;
		}

		// The profile is only updated when either character differs from the stored one, so an
		// unchanged exit makes no customisation call.
		if (femaleCharacterData.IsNotEqualTo (m_playerProfile.FemaleCharacter) || maleCharacterData.IsNotEqualTo (m_playerProfile.MaleCharacter))
		{
			CharacterData prevCharData = m_playerProfile.FemaleCharacter;
			
			yield return StartCoroutine( m_playerProfile.CustomisationChangeCoroutine( femaleCharacterData, maleCharacterData ) );

			isChange =1;
		}

		if( m_scriptLocation == ScriptLocation.Wardrobe )
		{
			// The value must have been stored as a DateTime under this key; WardrobeUIManager
			// writes it whenever the shown clothes change.
			System.TimeSpan timeInWardrobe = System.DateTime.UtcNow.Subtract((System.DateTime)m_analyticsHelper.GetElementData("Wardrobe Start Time"));
			int secondsInWardrobe = (int)timeInWardrobe.TotalSeconds;

			m_analyticsHelper.SetElementData ("Player Image", femaleCharacterData.ToAnalyticsValue ());
			// changed is 1 when the customisation coroutine ran and 0 otherwise.
			Dictionary<string, object> eventContent = new Dictionary<string, object>() {{"changed", isChange},  };
			AnalyticsManager.Instance.SendAnalytics ("exitWardrobe", eventContent);
		}


		if (m_eventsAfterCostumeSave != null)
		{
			m_eventsAfterCostumeSave.Invoke ();
		}
	}
}
