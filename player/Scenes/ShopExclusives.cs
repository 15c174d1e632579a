// The map's exclusive offer: the top bar's button with the stock left, its panel (stock
// slider, item, buy button through the purchase panels), and the couple on the map, who are dressed
// in what a purchase brings.
using UnityEngine;
using UnityEngine.UI;

public static class ShopExclusives
{
	public static void Add(GameObject package, GameObject panels)
	{
		GameObject couple = Placeholders.Child(package, "Couple");
		// Only the female is set to take the player's chosen recipe, and the male is built with
		// defaults.
		WardrobeSceneBuilder.Character(couple, "Female", false).m_populateWithPlayerChosenRecipe = true;
		WardrobeSceneBuilder.Character(couple, "Male", true);

		Exclusives exclusives = Placeholders.Child<Exclusives>(package, "Exclusives");
		GameObject button = Placeholders.Child(exclusives.gameObject, "ExclusivesButton");
		Placeholders.Set(exclusives, "m_button", button);
		// The Animator is added to the same button object that is stored as m_button.
		Placeholders.Set(exclusives, "m_buttonAnimator", button.AddComponent<Animator>());
		GameObject remaining = Placeholders.Child(button, "Remaining");
		Placeholders.Set(exclusives, "m_buttonRemaining", remaining);
		Placeholders.Set(exclusives, "m_buttonRemainingText", Placeholders.Child<Text>(remaining, "Count"));

		GameObject panel = Placeholders.Child(exclusives.gameObject, "ExclusivesPanel");
		// The panel starts hidden, and the button's click handler below is what shows it.
		panel.SetActive(false);
		Placeholders.Wire(button.AddComponent<Button>().onClick, panel, "SetActive", true);
		Slider slider = Placeholders.Child<Slider>(panel, "Stock");
		Placeholders.Set(exclusives, "m_slider", slider);
		Placeholders.Set(exclusives, "m_sliderLocalize", Localized(slider.gameObject, "Text"));
		Placeholders.Set(exclusives, "m_itemImage", Placeholders.Child<Image>(panel, "ItemImage"));
		Placeholders.Set(exclusives, "m_itemDescription", Localized(panel, "Description"));
		Button buy = Placeholders.Child<Button>(panel, "BuyButton");
		// The purchase panels object is passed as the argument, so PurchaseExclusiveItem gets it
		// on every tap of the buy button.
		Placeholders.Wire(buy.onClick, exclusives, "PurchaseExclusiveItem", panels);
		Placeholders.Set(exclusives, "m_buyButton", buy.gameObject);
		Placeholders.Wire(Placeholders.Child<Button>(panel, "CloseButton").onClick, panel, "SetActive", false);
	}

	/// <summary>
	/// Fetches the DynamicLocalize child by name, adds a Text on that same object and stores it in
	/// m_text, so the component has a Text to write its output into.
	/// </summary>
	static DynamicLocalize Localized(GameObject parent, string name)
	{
		DynamicLocalize localize = Placeholders.Child<DynamicLocalize>(parent, name);
		localize.m_text = localize.gameObject.AddComponent<Text>();
		return localize;
	}
}
