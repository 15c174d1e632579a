/*
 * On Start, applies the player profile's female character data to the CharacterCustomisation on
 * this object through ChooseCostume.
 */
using UnityEngine;
using Zenject;

public class SetCurrentCostume : MonoBehaviour
{
    [Inject]
    PlayerProfile m_playerProfile;


    void Start()
    {
        SetFromCurrentCostume();
    }

    private void SetFromCurrentCostume()
    {
        CharacterCustomisation charCustom = GetComponent<CharacterCustomisation>();

        CharacterData charData = new CharacterData();
        charData = m_playerProfile.FemaleCharacter;
        charCustom.ChooseCostume(charData);
    }

}
