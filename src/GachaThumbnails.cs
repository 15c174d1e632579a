/*
 * Editor-created asset mapping gacha id strings to the box and logo sprites that OfferItemIcon
 * shows for gacha items.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Offer/GachaThumbnail", order = 1)]
public class GachaThumbnails : ScriptableObject
{
	[System.Serializable]
	public class GachaThumbnail
	{
		public string m_gachaId;
		public Sprite m_gachaBox;
		public Sprite m_gachaLogo;
	}

	public List<GachaThumbnail> m_gachaThumbnails;
}
