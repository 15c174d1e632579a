// The round's out-of-moves offer: opened by OpenBuyMoreDanceMove, it sells five more moves for gems
// through the purchase panels and the server (BuyDanceMoveRenderer, FindPlayerProfile), offers an
// advert only while one is ready (AdvertRenderer), and its "no thanks" lets the round end.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Match3MovesOffer
{
	const int ExtraMoves = 5;

	public static void Add(GameObject root, Match3Script match3)
	{
		GameObject offer = Placeholders.Child(root, "BuyMoreMoves");
		FindPlayerProfile finder = offer.AddComponent<FindPlayerProfile>();
		GameObject popup = Placeholders.Child(offer, "Popup");
		popup.SetActive(false);

		BuyDanceMoveRenderer buy = popup.AddComponent<BuyDanceMoveRenderer>();
		buy.ExtraDanceMoveCost = Placeholders.Child<Text>(popup, "Cost");
		Placeholders.Child<Text>(popup, "Gems").gameObject.AddComponent<CashTextUpdater>();
		GameObject panels = Placeholders.Child(popup, "PurchasePanels");
		MapSceneBuilder.Panel<PanelDataBuyConfirmation>(panels, "BuyConfirmationPanel");
		MapSceneBuilder.Panel<PanelDataPurchaseFailed>(panels, "PurchaseFailedPanel");
		MapSceneBuilder.Panel<PanelDataNotEnoughCurrency>(panels, "NotEnoughCurrencyPanel");
		foreach (string field in new[] { "m_noEnoughCurrency", "m_EnoughCurrency", "m_makePurchase", "m_purchaseSucceeded", "m_purchasePanelCancelled" })
			Placeholders.Set(buy, field, new UnityEvent());
		// Both outcomes open the purchase panels: the confirmation, or short of gems the not-enough-currency panel.
		Placeholders.Wire(buy.m_EnoughCurrency, buy, "ConfirmPurchase", panels);
		Placeholders.Wire(buy.m_noEnoughCurrency, buy, "ConfirmPurchase", panels);
		Placeholders.Wire(buy.m_makePurchase, finder, "BuyExtraDanceMoves");
		Placeholders.Wire(buy.m_purchaseSucceeded, match3, "AddMoveAndReplay", ExtraMoves);
		Placeholders.Wire(buy.m_purchaseSucceeded, popup, "SetActive", false);
		Placeholders.Wire(Placeholders.Child<Button>(popup, "BuyButton").onClick, buy, "checkCurrency");

		// The advert option, shown only while an advert is ready; a watched one gives the same moves.
		GameObject watchAd = Placeholders.Child(popup, "WatchAdButton");
		GalvodorAdvertManagerCaller caller = watchAd.AddComponent<GalvodorAdvertManagerCaller>();
		Placeholders.Set(caller, "m_gamePlacement", GalvodorAdvertManagerPlacement.ExtraMoves);
		var finished = new UnityEvent();
		Placeholders.Wire(finished, match3, "AddMoveAndReplay", ExtraMoves);
		Placeholders.Wire(finished, popup, "SetActive", false);
		Placeholders.Set(caller, "m_onFinishAd", finished);
		Placeholders.Wire(watchAd.AddComponent<Button>().onClick, caller, "ShowAd");
		AdvertRenderer advert = popup.AddComponent<AdvertRenderer>();
		advert.adGamePlacement = GalvodorAdvertManagerPlacement.ExtraMoves;
		advert.RemoveAdvertOption = new UnityEvent();
		advert.ShowAdvertOption = new UnityEvent();
		Placeholders.Wire(advert.RemoveAdvertOption, watchAd, "SetActive", false);
		Placeholders.Wire(advert.ShowAdvertOption, watchAd, "SetActive", true);

		// Declining lets the round's next check finish the game.
		Button decline = Placeholders.Child<Button>(popup, "NoThanksButton");
		Placeholders.Wire(decline.onClick, match3, "BuyDanceMoveTimeout");
		Placeholders.Wire(decline.onClick, popup, "SetActive", false);

		GameEventListener listener = offer.AddComponent<GameEventListener>();
		var open = new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenBuyMoreDanceMove", m_actionsOnEvent = new UnityEvent() };
		Placeholders.Wire(open.m_actionsOnEvent, popup, "SetActive", true);
		Placeholders.Wire(open.m_actionsOnEvent, advert, "CheckRenderer");
		listener.m_eventsToListenFor = new[] { open };
	}
}
