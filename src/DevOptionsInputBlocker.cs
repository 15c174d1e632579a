/*
 * Keeps one static nesting count, shared by every instance, that suppresses the dev menu's key
 * input while it is above zero; each BlockDebugInput needs a matching UnblockDebugInput, so after
 * two blocks and one unblock input stays blocked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used
#pragma warning disable 0414 // private field assigned but not used.

public class DevOptionsInputBlocker : MonoBehaviour
{
    private static int ms_blockDebugInputLevel = 0;

    public static bool IsInputBlocked()
    {
        return (ms_blockDebugInputLevel > 0);
    }

    public void BlockDebugInput()
    {
        ms_blockDebugInputLevel++;
    }

    public void UnblockDebugInput() // would be better as OnApplicationFocus, but not helpful for tutorial
    {
        // The count stops at zero, so extra unblocks cannot leave it negative and cancel out later
        // blocks.
        if( ms_blockDebugInputLevel > 0 )
            ms_blockDebugInputLevel--;
    }
}
