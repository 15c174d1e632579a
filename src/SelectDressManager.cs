using FullInspector;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// The dress index is ignored. Any choice simply advances to the next managed scene.
/// </summary>
public class SelectDressManager : BaseBehavior
{
    [Inject]
    private PlayerProfile m_playerProfile;

    //PRIVATE PROPERTIES
    [SerializeField]
    CharacterCustomisationLink m_characterData;

    [SerializeField]
    List<CharacterCustomisation> m_characters = new List<CharacterCustomisation>();

    [SerializeField]
    List<DressStringPopulator.DressLabels> m_dressLabels = new List<DressStringPopulator.DressLabels>();

    List<string> m_chosenDresses = new List<string>();

    //PUBLIC FUNCTIONS
    // Use this for initialization
	void Start () {
	}

    /// <summary>
    /// Moves on to the next scene once a dress is chosen
    /// </summary>
    /// <param name="i"> int of the dress chosen</param>
    public void ChooseDress( int i)
    {
        // Needs a SwitchManagedScene on the same GameObject.
        GetComponent<SwitchManagedScene>().SwitchToNextScene();
    }
}
