/*
 * MonoBehaviour that exposes two scene-assigned customisation links, one female and one male,
 * through a static Instance. Instance is set only in Start, so it stays null until this object's
 * Start has run, and a later copy's Start overwrites it.
 */
using UnityEngine;

// Used to specify which character customisation to use from the different magazine skins

public class CharacterCustomisationGlobal : MonoBehaviour
{
    [SerializeField]
    CharacterCustomisationLink m_femaleCharCustomisation;
    [SerializeField]
    CharacterCustomisationLink m_maleCharCustomisation;

    private static CharacterCustomisationGlobal ms_instance;
    public static CharacterCustomisationGlobal Instance
    {
        get { return ms_instance; }
    }

    public CharacterCustomisationLink FemaleCharacterCustomisation
    {
        get { return m_femaleCharCustomisation; }
    }

    public CharacterCustomisationLink MaleCharacterCustomisation
    {
        get { return m_maleCharCustomisation; }
    }

    void Start()
    {
        ms_instance = this;
    }
}
