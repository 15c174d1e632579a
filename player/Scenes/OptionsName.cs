// The name panel past the first name: the shown name, whose tap reopens the name overlay, and the
// rename's purchase panels (buy confirmation, not enough gems with the gem pack, failed) as the
// map's, beside the overlay, which the confirm hides before it pays.
using UnityEngine;
using UnityEngine.UI;

public static class OptionsNameBuilder
{
	/// <summary>Wires the reopening and returns the object holding the panels' data, which PayForName takes.</summary>
	public static GameObject Build(GameObject panel, GameObject overlay)
	{
		Button reopen = panel.transform.Find("PlayerName").gameObject.AddComponent<Button>();
		Placeholders.Wire(reopen.onClick, overlay, "SetActive", true);
		GameObject panels = Placeholders.Child(panel, "PurchasePanels");
		MapSceneBuilder.Panel<PanelDataBuyConfirmation>(panels, "BuyConfirmationPanel");
		MapSceneBuilder.Panel<PanelDataNotEnoughCurrency>(panels, "NotEnoughCurrencyPanel");
		MapSceneBuilder.Panel<PanelDataPurchaseFailed>(panels, "PurchaseFailedPanel");
		return panels;
	}
}
