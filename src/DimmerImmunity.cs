/*
 * Exempts its object from every Dimmer, because the check returns true.
 */
using UnityEngine;

public class DimmerImmunity : MonoBehaviour
{
    public bool IsImmuneToDimmer(Dimmer dimmer)
    {
        return true;
    }
}
