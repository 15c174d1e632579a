/*
 * Shows two live memory figures each frame: the managed heap from GC.GetTotalMemory without
 * forcing a collection first, and Unity's Profiler.usedHeapSize, both formatted "N0", so 1234567
 * reads "1,234,567" in an English culture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used

public class MemoryMonitor : MonoBehaviour
{
    public Text m_monoMemory;
    public Text m_unityMemory;

    void Update()
    {
        long usedBytes = System.GC.GetTotalMemory( false );
        m_monoMemory.text = "Mono: " + usedBytes.ToString( "N0" );

        uint usedBytesUnity = Profiler.usedHeapSize;
        m_unityMemory.text = "Unity: " + usedBytesUnity.ToString( "N0" );
    }
}
