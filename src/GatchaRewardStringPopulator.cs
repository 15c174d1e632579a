/*
 * Holds a clothing data reference and a UI Text, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GatchaRewardStringPopulator : MonoBehaviour
{
	public ClothingDataInterface m_clothingData;
	public Text m_text;
}
