/*
 * Exposes a static cue ID equal to the string hash code of cue1.
 */
using UnityEngine;

public abstract class SoundUserCues
{
    public static readonly int ms_cue1 = new string("cue1".ToCharArray()).GetHashCode();
}
