using UnityEngine;

/// <summary>
/// Holds symbol sprites set in the inspector; it has no behaviour of its own.
/// </summary>
public class DanceSymbolAutoScript : MonoBehaviour
{
    public Sprite[] m_referenceSymbols;

    // Use this for initialization
    void Start()
    {
    }
}
