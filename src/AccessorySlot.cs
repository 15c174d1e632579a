/*
 * Shows one accessory reward cell. Show finds the settings entry for a gacha type and fills in a
 * translated title, the icon and an xN multiplier, while Hide deactivates the cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccessorySlot : MonoBehaviour
{

	[SerializeField] private AccessorySettings m_settings;

	[SerializeField] private Text m_titleText;

	[SerializeField] private Text m_multiplierText;

	[SerializeField] private Image m_icon;

	public void Show(GachaType type, int multiplier)
	{
		AccessorySettings.AccessorySetting accessorySetting = m_settings.m_values.Find(x => x.m_gachaType == type);
		// If no entry matches the type, nothing changes, so a slot hidden beforehand stays hidden.
		if(accessorySetting != null) {
			m_titleText.text = DynamicLocalize.Translate(accessorySetting.m_title);
			m_icon.sprite = accessorySetting.m_icon;
			m_multiplierText.text = "x" + multiplier.ToString();
			gameObject.SetActive(true);
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

}
