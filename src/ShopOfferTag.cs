/*
 * Shows or hides this offer tag at Start according to ShopManager's display-offer setting, then
 * registers the tag with ShopManager.
 */
using UnityEngine;

public class ShopOfferTag : MonoBehaviour
{
	public enum ShopOfferTagType
	{
		DiamondOffer,
		BundleOffer
	}
	
	[SerializeField] private ShopOfferTagType m_tagType;
	public GameObject m_countdown;

	public ShopOfferTagType TagType
	{
		get{ return m_tagType; }
	}
	
	void Start()
	{
		gameObject.SetActive(ShopManager.GetInstance().GetDisplayOffer());
		ShopManager.GetInstance().SetOfferTagToEnable(this);
	}
}
