/*
 * Orders wardrobe entries with a configurable chain of sort criteria. Each comparer is given the
 * inventory, an array of WardrobeSortBy and the purchasable item catalogue through Prepare, then
 * walks the criteria in order. The first criterion that tells two entries apart decides, negated
 * if that criterion is reversed. Criteria marked for skipping are ignored while the tutorial is
 * active, and full ties return 0. RecipeSorter handles any value type as CustomDataBase, and
 * ClothingRecipeSorter adds name, rarity and dance ordering for clothing recipes. Ownership counts
 * come from GetQuantity, which can count free catalogue items as owned.
 */
using System;
using System.Collections.Generic;


public class WardrobeSorter
{
	/// <summary>
	/// Each value selects one case in a comparer's switch; a value a comparer has no working case
	/// for adds nothing to the order, for example danceType in RecipeSorter.
	/// </summary>
	public enum WardrobeSortByEnum
	{
		gotAnyQuantity,
		gotAnyQuantityOrFree,
		quantity,
		rarity,
		editorName,
		paid,
		dictionaryIndex,
		danceType,
		orderIndex,
		availableTo,
		removesItems,
		highlighted,
	}

	/// <summary>
	/// Returns the item's availability end timestamp, with 0 meaning no end. For local-time items
	/// the UTC offset is taken off, so a timestamp of 100000 at an offset of +2 hours becomes
	/// 100000 - 7200 = 92800.
	/// </summary>
	public static int GetHowLongTo( CustomDataBase item )
	{
		int availableTo = item.m_availableToTimestamp;
		
		if (availableTo == 0)
		{
			return 0;
		}

		if (item.m_localTimeGacha)
		{
			TimeSpan offset = TimeSpan.FromHours(GalvodorTime.GetUTCOffsetHours ());
			availableTo -= (int)offset.TotalSeconds;
		}

		return availableTo;
	}

	/// <summary>
	/// Items with an end time sort before items without one, and earlier end times come first. For
	/// example, A at 500 and B at 0 gives -1, so A first; A at 900 and B at 500 gives 1, so B
	/// first.
	/// </summary>
	private static int CompareAvailableTo(CustomDataBase recipeA, CustomDataBase recipeB)
	{
		int availableToA = GetHowLongTo (recipeA);
		int availableToB = GetHowLongTo (recipeB);

		if (availableToA == availableToB)
		{
			return 0;
		}

		//  Zeroes go last
		if (availableToA == 0 || availableToB == 0)
		{
			if (availableToA != 0)
			{
				return -1;
			}
			else if (availableToB != 0)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
		else
		{
			return availableToA <= availableToB ? -1 : 1;
		}
	}


	/// <summary>
	/// Highlighted items sort first. The arguments are swapped in CompareTo, so A highlighted and B
	/// not gives false.CompareTo(true) = -1.
	/// </summary>
	private static int CompareShouldHighlight(PurchasableItemData purchasableItemData, PlayerInventory playerInventory, string itemIdA, string itemIdB)
	{
		int quantityA = GetQuantity( purchasableItemData, playerInventory, itemIdA );
		int quantityB = GetQuantity( purchasableItemData, playerInventory, itemIdB );
		
		bool highlightA = WardrobePurchases.ShouldHighlight(itemIdA, quantityA > 0);
		bool highlightB = WardrobePurchases.ShouldHighlight(itemIdB, quantityB > 0);

		int compareHighlight = highlightB.CompareTo(highlightA);

		return compareHighlight;
	}

	/// <summary>
	/// Gets the owned count from DressLevelManager. An unowned item that costs no hard currency or
	/// is missing from the catalogue gets freeItemQuantity instead. The default is 0, so only
	/// callers passing 1 see free items as owned. If the catalogue is null or empty, the owned
	/// count is returned unchanged.
	/// </summary>
	private static int GetQuantity(PurchasableItemData purchasableItemData, PlayerInventory playerInventory, string itemId, int freeItemQuantity = 0)
	{
		int quantity = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(playerInventory, itemId);
		if (quantity == 0
		    && purchasableItemData != null
		    && purchasableItemData.Items != null
		    && purchasableItemData.Items.Count > 0)
		{
			PurchasableItemData.PurchasableItemInfo info;
			if (purchasableItemData.Items.TryGetValue (itemId, out info))
			{
				if (info.hardCurrencyCost == 0)
				{
					quantity = freeItemQuantity;
				}
			}
			else
			{
				quantity = freeItemQuantity;
			}
		}

		return quantity;
	}


	/// <summary>
	/// One step in the sort chain, with a flag to negate its result and a flag to ignore it during
	/// the tutorial.
	/// </summary>
	public class WardrobeSortBy
	{
		public WardrobeSortByEnum m_sortType;
		public bool m_reverse = false;
		public bool m_skipInFTUE = false;
	}


	/// <summary>
	/// An entry being sorted; m_dictionaryIndex is its position in the source collection, read by
	/// the dictionaryIndex criterion.
	/// </summary>
	public class RecipeKeyVal<T>
	{
		public int m_dictionaryIndex;
		public string m_key;
		public T m_value;
	}


	public class RecipeSorter<T> : IComparer<RecipeKeyVal<T>>
	{
		PlayerInventory m_playerInventory;
		WardrobeSortBy[] m_wardrobeSortBy;
		PurchasableItemData m_purchasableItemData;

		/// <summary>
		/// Must be called before sorting; with no criteria array, Compare returns 0 for every pair.
		/// </summary>
		public void Prepare( PlayerInventory playerInventory, WardrobeSortBy[] wardrobeSortBy, PurchasableItemData purchasableItemData )
		{
			m_playerInventory = playerInventory;
			m_wardrobeSortBy = wardrobeSortBy;
			m_purchasableItemData = purchasableItemData;
		}

		/// <summary>
		/// Values that are not CustomDataBase come out of the as cast as null in recipeA and
		/// recipeB; only the availableTo and removesItems cases read them.
		/// </summary>
		public int Compare( RecipeKeyVal<T> keyValA, RecipeKeyVal<T> keyValB )
		{
			CustomDataBase recipeA = keyValA.m_value as CustomDataBase;
			CustomDataBase recipeB = keyValB.m_value as CustomDataBase;
			string recipeAkey = keyValA.m_key;
			string recipeBkey = keyValB.m_key;
			bool inFtue = FtueStoreState.IsInFTUE();

			if( m_wardrobeSortBy != null )
			{
				for( int index=0; index < m_wardrobeSortBy.Length; ++index )
				{
					// The tutorial check is read once per comparison, so criteria can switch on or
					// off between two sorts.
					if( inFtue && m_wardrobeSortBy[index].m_skipInFTUE )
					{
						continue;
					}
					
					int value = 0;
					
					switch( m_wardrobeSortBy[index].m_sortType )
					{
					case WardrobeSortByEnum.gotAnyQuantity:
						int recipeAQuantity = GetQuantity (m_purchasableItemData, m_playerInventory, recipeAkey);
						int recipeBQuantity = GetQuantity (m_purchasableItemData, m_playerInventory, recipeBkey);
						
						if( recipeAQuantity > 0 && recipeBQuantity == 0 )
						{
							value = -1;			// recipeA first
						}
						else if ( recipeAQuantity == 0 && recipeBQuantity > 0 )
						{
							value = 1;			// recipeB first
						}
						else
						{
							// both have quantity or neither have
						}
						break;
						
					case WardrobeSortByEnum.gotAnyQuantityOrFree:
						// Passing 1 as the free quantity counts free or uncatalogued items as
						// owned for this criterion only.
						int recipeAQuantityWithFree = GetQuantity (m_purchasableItemData, m_playerInventory, recipeAkey, 1);
						int recipeBQuantityWithFree = GetQuantity (m_purchasableItemData, m_playerInventory, recipeBkey, 1);
						
						if( recipeAQuantityWithFree > 0 && recipeBQuantityWithFree == 0 )
						{
							value = -1;			// recipeA first
						}
						else if ( recipeAQuantityWithFree == 0 && recipeBQuantityWithFree > 0 )
						{
							value = 1;			// recipeB first
						}
						else
						{
							// either or neither have free or quantity
						}
						break;
						
						
					case WardrobeSortByEnum.quantity:
						int recipeAQuantityQ = GetQuantity (m_purchasableItemData, m_playerInventory, recipeAkey);
						int recipeBQuantityQ = GetQuantity (m_purchasableItemData, m_playerInventory, recipeBkey);
						if( recipeAQuantityQ != recipeBQuantityQ )
						{
							// Higher counts come first; A owning 3 and B owning 1 gives 1 - 3 =
							// -2, so A sorts first.
							value = recipeBQuantityQ - recipeAQuantityQ;
						}
						break;
						
					// These three criteria have no effect here and fall through to the next
					// criterion.
					case WardrobeSortByEnum.editorName:
						break;
						
					case WardrobeSortByEnum.rarity:
						break;
						
					case WardrobeSortByEnum.paid:
						break;
						
					case WardrobeSortByEnum.dictionaryIndex:
						{
							// Larger source indexes come first; A at 2 and B at 5 gives 3, so B
							// sorts first.
							int dictionaryIndexSort = keyValB.m_dictionaryIndex - keyValA.m_dictionaryIndex;
							if( dictionaryIndexSort != 0 )
							{
								value = dictionaryIndexSort;
							}
						}
						break;

					case WardrobeSortByEnum.orderIndex:
						// Applied only when both values are Orderable, in ascending order of
						// m_orderIndex.
						if( !(keyValA.m_value is Orderable) || !(keyValB.m_value is Orderable) )
						{
							break;
						}

						value = (keyValA.m_value as Orderable).m_orderIndex.CompareTo((keyValB.m_value as Orderable).m_orderIndex);
						break;

					case WardrobeSortByEnum.availableTo:
						value = CompareAvailableTo(recipeA, recipeB);
						break;

					case WardrobeSortByEnum.removesItems:
						// ClothingRecipe in Wardrobe with value==true first
						value = recipeB.m_removesItems.CompareTo(recipeA.m_removesItems);
						break;

					case WardrobeSortByEnum.highlighted:
						value = CompareShouldHighlight(m_purchasableItemData, m_playerInventory, recipeAkey, recipeBkey);
						break;
					}
					
					// A result of 0 moves on to the next criterion, and only a decisive result is
					// reversed.
					if( value != 0 )
					{
						if( m_wardrobeSortBy[index].m_reverse )
						{
							value = -value;
						}
						
						return value;
					}
				}
			}
			
			// keep them in the same order
			return 0;
		}
	}
	
	
	
	/// <summary>
	/// The same chain typed to ClothingRecipe. Here editorName, rarity and danceType have working
	/// cases, but gotAnyQuantityOrFree has no case and so never decides.
	/// </summary>
	public class ClothingRecipeSorter : IComparer<RecipeKeyVal<ClothingRecipe>>
	{
		PlayerInventory m_playerInventory;
		WardrobeSortBy[] m_wardrobeSortBy;
		PurchasableItemData m_purchasableItemData;

		public void Prepare( PlayerInventory playerInventory, WardrobeSortBy[] wardrobeSortBy, PurchasableItemData purchasableItemData )
		{
			m_playerInventory = playerInventory;
			m_wardrobeSortBy = wardrobeSortBy;
			m_purchasableItemData = purchasableItemData;
		}
				
		public int Compare( RecipeKeyVal<ClothingRecipe> keyValA, RecipeKeyVal<ClothingRecipe> keyValB )
		{
			ClothingRecipe recipeA = keyValA.m_value;
			ClothingRecipe recipeB = keyValB.m_value;
			string recipeAkey = keyValA.m_key;
			string recipeBkey = keyValB.m_key;
			bool inFtue = FtueStoreState.IsInFTUE();
			
			if( m_wardrobeSortBy != null )
			{
				for( int index=0; index < m_wardrobeSortBy.Length; ++index )
				{
					if( inFtue && m_wardrobeSortBy[index].m_skipInFTUE )
					{
						continue;
					}
					
					int value = 0;
					
					switch( m_wardrobeSortBy[index].m_sortType )
					{
					case WardrobeSortByEnum.gotAnyQuantity:
						int recipeAQuantity = GetQuantity (m_purchasableItemData, m_playerInventory, recipeAkey);
						int recipeBQuantity = GetQuantity (m_purchasableItemData, m_playerInventory, recipeBkey);
						
						if( recipeAQuantity > 0 && recipeBQuantity == 0 )
						{
							value = -1;			// recipeA first
						}
						else if ( recipeAQuantity == 0 && recipeBQuantity > 0 )
						{
							value = 1;			// recipeB first
						}
						else
						{
							// both have quantity or neither have
						}
						break;
						
					case WardrobeSortByEnum.quantity:
						int recipeAQuantityQ = GetQuantity (m_purchasableItemData, m_playerInventory, recipeAkey);
						int recipeBQuantityQ = GetQuantity (m_purchasableItemData, m_playerInventory, recipeBkey);
						if( recipeAQuantityQ != recipeBQuantityQ )
						{
							value = recipeBQuantityQ - recipeAQuantityQ;
						}
						break;
						
					case WardrobeSortByEnum.editorName:
						// Alphabetical by recipe name as ordered by String.Compare.
						int nameComparison = String.Compare( recipeA.m_name, recipeB.m_name );
						if( nameComparison != 0 )
						{
							value = nameComparison;
						}
						break;
						
					case WardrobeSortByEnum.rarity:
						if( recipeA.m_rarity != recipeB.m_rarity )
						{
							// The values are known to differ here, so the larger rarity value
							// always sorts first: A at 1 and B at 3 gives 1, placing B first.
							value = (int)recipeA.m_rarity <= (int)recipeB.m_rarity ? 1 : -1;
						}
						break;
						
					case WardrobeSortByEnum.paid:
						break;
						
					case WardrobeSortByEnum.dictionaryIndex:
					{
						int dictionaryIndexSort = keyValB.m_dictionaryIndex - keyValA.m_dictionaryIndex;
						if( dictionaryIndexSort != 0 )
						{
							value = dictionaryIndexSort;
						}
					}
						break;
						
					case WardrobeSortByEnum.danceType:
						if( recipeA.m_dance != recipeB.m_dance )
						{
							// Like rarity, the larger dance type value sorts first.
							value = (int)recipeA.m_dance <= (int)recipeB.m_dance ? 1 : -1;
						}
						break;
						
					case WardrobeSortByEnum.orderIndex:
						// Null recipes skip this criterion rather than being compared.
						if( keyValA.m_value == null || keyValB.m_value == null)
						{
							break;
						}
						
						value = keyValA.m_value.m_orderIndex.CompareTo(keyValB.m_value.m_orderIndex);
						break;

					case WardrobeSortByEnum.availableTo:
						value = CompareAvailableTo(recipeA, recipeB);
						break;
						
					case WardrobeSortByEnum.removesItems:
						// ClothingRecipe in Wardrobe with value==true first
						value = recipeB.m_removesItems.CompareTo(recipeA.m_removesItems);
						break;

					case WardrobeSortByEnum.highlighted:
						value = CompareShouldHighlight(m_purchasableItemData, m_playerInventory, recipeAkey, recipeBkey);
						break;
						
					}
					
					if( value != 0 )
					{
						if( m_wardrobeSortBy[index].m_reverse )
						{
							value = -value;
						}
						
						return value;
					}
				}
			}
			
			// keep them in the same order
			return 0;
		}
	}
}
