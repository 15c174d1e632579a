/*
 * Decides whether one wardrobe item should appear for the player by running ordered checks: lock
 * flag, SKU, dance type, ownership, the clothing tutorial rule, the exclusive rotation, then
 * minimum game version and availability window. Owning the item overrides every check after the
 * dance-type test.
 */
using System;

public class WardrobeItemAvailablity
{
	private const SKUMode m_SKU = SKUMode.USA;

	public static bool ShowableToPlayer( string key , CharacterCustomisation.Part part , CustomDataBase item , bool ftueActive , PlayerProfile playerProfile , PlayerInventory playerInventory )
	{
		// Totally locked, never available
		if( item.m_locked )
			return false;

		// SKU check
		if( !ShouldShowForSKU( item ) )
			return false;

		// Check chosen dance for the item
		// For clothing it will be set to Any for mixed dances
		if( part != CharacterCustomisation.Part.Clothing && item.m_dance == DanceScript.DanceType.Any )
			return false;

		// Bought already?
		bool boughtAlready = HasItemBeenPurchased( key , playerInventory );

		// Show if purchased already
		if( boughtAlready )
			return true;

		// Unowned clothing stays hidden while the tutorial is active.
		if( part == CharacterCustomisation.Part.Clothing )
		{
			if( ftueActive && !boughtAlready )
				return false;
		}

		// Exclusive special check
		if( item != null && item.m_rarity == ItemRarity.Exclusive )
		{
			string cur = Exclusives.Instance.GetCurrentExclusiveItemId();
			string next = Exclusives.Instance.GetNextExclusiveItemId();

			// An exclusive item shows only if it is the current or next exclusive, or the player
			// holds any of it.
			if( cur != key && next != key && !playerInventory.HasAnyOf( key ) )
				return false;
		}

		// Without a profile, the version and time-window checks are skipped.
		if( playerProfile == null )
			return true;
		
		bool versionOk = item.m_minVersion <= playerProfile.GameVersion;
		bool showableNowany = CheckAvailablePeriod( item );
		return versionOk && showableNowany;
	}

	static bool ShouldShowForSKU( CustomDataBase item )
	{
		return item.m_sku == SKUMode.GLOBAL || item.m_sku == SKUMode.USA;
	}

	static int GetPurchasedQuantity( string itemId , PlayerInventory playerInventory )
	{
		return DressLevelManager.Instance.GetQuantity(playerInventory, itemId);
	}

	static bool HasItemBeenPurchased( string itemId , PlayerInventory playerInventory )
	{
		// Owned means the quantity reported by DressLevelManager is above zero.
		return GetPurchasedQuantity( itemId, playerInventory) > 0;
	}


	static bool CheckAvailablePeriod( CustomDataBase item )
	{
		// Use local time if it's needed
		int curTs = GameManager.GetCurrentTime().GetUnixTimestamp();
		// The current timestamp is shifted by the UTC offset, so an offset of 2 hours adds 7200
		// seconds.
		if( item.m_localTimeGacha )
		{
			TimeSpan tsOffset = TimeSpan.FromHours( GalvodorTime.GetUTCOffsetHours() );
			curTs += (int)tsOffset.TotalSeconds;
		}

		// Zero means no bound, and both bounds are inclusive: with from 1000 and to 2000, the item
		// shows at 1000 and 2000 but not at 2001.
		bool showFromTime = item.m_availableFromTimestamp == 0 || !( item.m_availableFromTimestamp > curTs );
		bool showToTime = item.m_availableToTimestamp == 0 || !( item.m_availableToTimestamp < curTs );

		return showFromTime && showToTime;
	}
}
