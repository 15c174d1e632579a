/*
 * Chooses which bundle offer the shop shows and toggles the scene objects for that bundle's kind.
 * FindBundleToShow takes the first product, in list order, that ShouldShowBundle accepts and
 * stores it as the current bundle. It also notes the partner's sex, so BundleNeedsRefresh can
 * report when a partner change calls for choosing again. The analytics methods report on the
 * current bundle and do nothing when there is none.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using Zenject;

public class ShopBundleManager : BaseBehavior {

	public enum BundleType
	{
		NotBundle,
		ProBundle,
		OutfitBundle
		,ConversionBundle
	}
	
	[System.Serializable]
	private class BundleObjects
	{
		public BundleType m_bundleType;
		
		public GameObject[] m_bundleObjects;
	}
	
	[SerializeField]
	private BundleObjects[] m_bundleObjects;
	
	[Inject]
	private PlayerInventory m_playerInventory = null;

	[Inject]
	private PlayerProfile m_playerProfile = null;

	public List<ShopManager.IapProduct> m_bundlesShown = new List<ShopManager.IapProduct>();

	private ShopManager.IapProduct m_currentBundle = null;

	private bool m_bundleDecidedWhenMale;

	/// <summary>
	/// Hides the objects of every entry of another type, then activates the matching entry's
	/// objects after the loop, so an object listed under both ends up active. If several entries
	/// share the type, only the last is activated and the others are left untouched.
	/// </summary>
	public void SetupForType(BundleType type)
	{
		BundleObjects profileObjects = null;
		foreach (BundleObjects go in m_bundleObjects)
		{
			if (go.m_bundleType == type)
			{
				profileObjects = go;
			}
			else
			{
				foreach (GameObject bgo in go.m_bundleObjects)
				{
					bgo.SetActive(false);
				}
			}
		}

		if (profileObjects != null)
		{
			foreach (GameObject bgo in profileObjects.m_bundleObjects)
			{
				bgo.SetActive(true);
			}
		}
	}

	public void SetupForProduct(ShopManager.IapProduct product)
	{
		var type = GetBundleType(product);

		SetupForType(type);
	}
	
	public ShopManager.IapProduct FindBundleToShow(List<ShopManager.IapProduct> iaps)
	{
		foreach (var product in iaps)
		{
			if (ShouldShowBundle(product))
			{
				SetupForProduct(product);

				m_currentBundle = product;

				ProDancers.ProDancer currentPartner = m_playerProfile.PartnerProDancer;
				m_bundleDecidedWhenMale = ProDancers.Instance.IsMale(currentPartner);

				return product;
			}
		}

		// m_bundleDecidedWhenMale keeps its previous value when nothing qualifies.
		m_currentBundle = null;

		return null;
	}

	public bool BundleNeedsRefresh()
	{
		ProDancers.ProDancer currentPartner = m_playerProfile.PartnerProDancer;
		bool currentSex = ProDancers.Instance.IsMale(currentPartner);

		return currentSex != m_bundleDecidedWhenMale;
	}

	public ShopManager.IapProduct GetCurrentBundle()
	{
		return m_currentBundle;
	}
	
	/// <summary>
	/// A bundle qualifies only if the player can still use it. A pro dancer bundle needs a known,
	/// unowned dancer in item 0 of the same sex as the current partner. An outfit bundle needs none
	/// of items 1 onward owned, and item 0 is not checked. A conversion bundle needs item 0
	/// unowned. Any other tag is rejected.
	/// </summary>
	public bool ShouldShowBundle(ShopManager.IapProduct product)
	{
		BundleType type = GetBundleType(product);
		
		switch (type)
		{
		case BundleType.ProBundle:
			string proDancerId = product.items[0].type;
			
			ProDancers.ProDancer dancer = ProDancers.Instance.GetProDancerByInventoryId(proDancerId);

			if (dancer == null)
			{
				return false;
			}
			int quantity = m_playerInventory.GetQuantityOf(dancer.m_inventoryId);
			if (quantity > 0)
				return false;

			ProDancers.ProDancer currentPartner = m_playerProfile.PartnerProDancer;
			if (ProDancers.Instance.IsMale(currentPartner)
			   != ProDancers.Instance.IsMale(dancer))
				return false;

			break;
		case BundleType.OutfitBundle:
			for (int i = 1; i < product.items.Count; i++)
			{
				int test = m_playerInventory.GetQuantityOf(product.items[i].type);
				if (test > 0)
					return false;
			}

			break;

		case BundleType.ConversionBundle:

			int currency = m_playerInventory.GetQuantityOf(product.items[0].type);
			
			if (currency > 0)
				return false;

			break;

		case BundleType.NotBundle:
		default:
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Uses an exact, case-sensitive match on buttonTag; anything else is NotBundle.
	/// </summary>
	public BundleType GetBundleType(ShopManager.IapProduct product)
	{
		if (product.buttonTag == "ProDancerBundle")
		{
			return BundleType.ProBundle;
		}
		else if (product.buttonTag == "OutfitBundle")
		{
			return BundleType.OutfitBundle;
		}
		else if (product.buttonTag == "ConversionBundle")
		{
			return BundleType.ConversionBundle;
		}

		return BundleType.NotBundle;
	}

	void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			// Regaining focus clears the record, so each bundle can be reported as shown once per
			// focus.
			m_bundlesShown.Clear();
		}
	}

	public void ShowBundleAnalytic(string fromWhere)
	{
		if (m_currentBundle == null)
			return;

		if (m_bundlesShown.Contains(m_currentBundle))
			return;

		m_bundlesShown.Add(m_currentBundle);

		var eventData = new Dictionary<string, object> 
		{
			{ "productID", m_currentBundle.id },
			{ "current_screen", fromWhere }
		};

		AnalyticsManager.Instance.SendAnalytics("showBundleOffer", eventData);
	}

	public void EnterBundleAnalytic(string fromWhere, bool offerClicked)
	{
		if (m_currentBundle == null)
			return;

		double offerEnd = ShopManager.GetInstance().GetOfferCountdown();
		// Treats GetOfferCountdown as an end time in seconds since the Unix epoch. An end of 5000
		// with the current time at 4400 s gives 600. The cast truncates, and the value goes
		// negative after the offer ends.
		int secondsRemaining = (int)(offerEnd - (GameManager.GetCurrentTime() - new System.DateTime(1970,1,1)).TotalSeconds);

		var eventData = new Dictionary<string, object> 
		{
			{ "productID", m_currentBundle.id },
			{ "current_screen", fromWhere },
			{ "offer_clicked", offerClicked },
			{ "time_remaining", secondsRemaining }
		};

		AnalyticsManager.Instance.SendAnalytics("enterBundleOffer", eventData);
	}
}
