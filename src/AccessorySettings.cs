/*
 * Editor-created asset listing, for each gacha type, the title term and icon that AccessorySlot
 * looks up to show an accessory reward.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Offer/Accessory Settings", order = 3)]
public class AccessorySettings : ScriptableObject
{
	[System.Serializable]
	public class AccessorySetting
	{
		public GachaType m_gachaType;
		public string m_title;
		public Sprite m_icon;
	}

	public List<AccessorySetting> m_values;

}
