/*
 * Displays one item of an offer bundle. For gacha items SetupIcon shows an xN multiplier plus box
 * and logo sprites looked up by gacha id; other item types hide the item area. Every call ends by
 * rescaling.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfferItemIcon : MonoBehaviour
{

	[SerializeField] private Image m_gachaBoxImage;

	[SerializeField] private Image m_gachaLogo;

	[SerializeField] private Text m_multiplierText;

	[SerializeField] private GameObject m_itemArea;

	[SerializeField] private GachaThumbnails m_thumbnails;

	[SerializeField] private UIScaler m_uiScaler;
	private TextureAsset m_pngAsset;

	public void SetupIcon(ShopManager.IapItem item)
	{
		gameObject.SetActive(true);
		if (item.type == "gacha") {
			m_itemArea.SetActive(true);
			m_multiplierText.text = "x" + item.quantity;
			GachaThumbnails.GachaThumbnail thumbnail = m_thumbnails.m_gachaThumbnails.Find(x => x.m_gachaId == item.gacha);
			// With no matching thumbnail, the images keep the sprites and visibility a previous
			// item left.
			if (thumbnail != null) {
				bool boxImageFound = (thumbnail.m_gachaBox != null);
				m_gachaBoxImage.gameObject.SetActive(boxImageFound);
				if (boxImageFound) {
					m_gachaBoxImage.sprite = thumbnail.m_gachaBox;
				}
				bool logoImageFound = (thumbnail.m_gachaLogo != null);
				m_gachaLogo.gameObject.SetActive(logoImageFound);
				if (logoImageFound) {
					m_gachaLogo.sprite = thumbnail.m_gachaLogo;
				}
			}
		} else {
			m_itemArea.SetActive(false);
		}
		// Falls back to a UIScaler on the same object when none is assigned.
		if (m_uiScaler == null) {
			m_uiScaler = this.GetComponent<UIScaler>();
		}
		m_uiScaler.Rescale();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

}
