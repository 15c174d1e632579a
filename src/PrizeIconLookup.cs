/*
 * Maps gacha bag types and prize item types to sprites from dictionaries serialised in the
 * inspector. A type with no entry gets the default bag or prize sprite.
 */
using UnityEngine;
using FullInspector;
using System.Collections.Generic;

public class PrizeIconLookup : BaseBehavior
{
	[SerializeField]
	private Sprite m_fallbackBag;

	[SerializeField]
	private Sprite m_fallbackPrize;

	[SerializeField]
	private Dictionary<GachaType, Sprite> m_bagIcons;

	[SerializeField]
	private Dictionary<ItemType, Sprite> m_prizeIcons;

	public Sprite GetBagIcon( GachaType gachaType ) {
		Sprite returnSprite = null;
		
		// TryGetValue leaves the sprite null on a miss, so the fallback replaces it.
		if( !m_bagIcons.TryGetValue(gachaType, out returnSprite) ) {
			returnSprite = m_fallbackBag;
		}
		
		return returnSprite;
	}

	public Sprite GetPrizeIcon( ItemType itemType ) {
		Sprite returnSprite = null;
		
		if( !m_prizeIcons.TryGetValue(itemType, out returnSprite) ) {
			returnSprite = m_fallbackPrize;
		}
		
		return returnSprite;
	}
}
