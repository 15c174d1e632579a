/*
 * Component that hands out one serialized customisation data asset through a read-only property.
 */
using UnityEngine;

public class CharacterCustomisationLink : MonoBehaviour
{
    [SerializeField]
    private CharacterCustomisationData m_data;

    public CharacterCustomisationData Data { get { return m_data; } }
}
