/*
 * Exposes a UI text for the new-fans count to the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

using BRIBERO;

public class ResultsFansScript : MonoBehaviour
{
    public Text m_newFansText = null;    
}
