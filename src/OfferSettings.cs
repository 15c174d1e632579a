/*
 * Editor-created asset holding per-offer presentation data, which OfferPanel finds by product id
 * to apply its title term and background colour.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Offer/Offer Settings", order = 2)]
public class OfferSettings : ScriptableObject
{
	[System.Serializable]
	public class OfferSetting
	{
		public string m_offerId;
		public string m_title;
		public Sprite m_offerGirl;
		public Color m_backgroundColor;
	}

	public List<OfferSetting> m_offerSettings;
}
