// The dance shop's tutorial (super state DanceShop, which the shop's first opening starts): the shop
// scene's FtueScene "DanceShopFtue" with the game's DanceShopFtue beside it. Each sub-state puts a
// line on the shop's heading (DANCE_SHOP_FTUE_LINE_N) and a finger on what to press: the heading's OK;
// then the shop fills, scrolls to the Quickstep's card (the player's own dance, whose click opens its
// info panel) and points at it; then at the info panel's close, whose click ends the state
// (DanceShopFtue.HandlePurchasePanelClose) and leaves every card of the shop to buy.
using UnityEngine;
using UnityEngine.UI;

public static class TutorialDanceShop
{
	public static FtueScene Add(GameObject root, DanceShopManager manager, GameEventRaiser raiser, Button infoClose)
	{
		GameObject popup = root.transform.Find("DanceShopPopup").gameObject;
		FtueScene ftue = Placeholders.Child<FtueScene>(root, "DanceShopFtue");
		DanceShopFtue shopFtue = ftue.gameObject.AddComponent<DanceShopFtue>();
		ScrollRect scroll = popup.GetComponentInChildren<ScrollRect>(true);
		Placeholders.Set(shopFtue, "m_scrollRect", scroll);
		Placeholders.Set(shopFtue, "m_danceSelectContainer", scroll.transform.Find("Dances"));
		GameObject finger = Placeholders.Prefab("FtuePointer");
		finger.SetActive(false);
		Placeholders.Set(shopFtue, "m_fingerPoitner", finger);
		GameObject blocker = Placeholders.Child(popup, "FtueInputBlocker");
		blocker.SetActive(false);
		Placeholders.Set(shopFtue, "m_ftueInputBlocker", blocker);
		Placeholders.Set(shopFtue, "m_eventRaiser", raiser);
		Placeholders.Set(shopFtue, "m_ftueScene", ftue);
		Placeholders.Set(shopFtue, "m_infoPanelCloseButton", infoClose);
		GameObject closePosition = Placeholders.Child(infoClose.gameObject, "FingerPosition");
		closePosition.SetActive(false);
		Placeholders.Set(shopFtue, "m_fingerClosePosition", closePosition);
		// The heading's OK, shown with its finger by the first line; its click hides it and moves the tutorial on.
		Button ok = Placeholders.Child<Button>(popup.transform.Find("Heading").gameObject, "OkButton");
		ok.gameObject.SetActive(false);
		Placeholders.Wire(ok.onClick, ok.gameObject, "SetActive", false);
		Placeholders.Wire(ok.onClick, ftue, "TriggerIncrementSubState");
		Placeholders.Set(shopFtue, "m_okayButton", ok.gameObject);
		// The heading's PLAYERNAME is the player's name when a line shows (DanceShopFtue.GetPlayerName).
		var playerName = new LocalizationVariableEvent();
		Placeholders.Wire(playerName, shopFtue, "GetPlayerName");
		Placeholders.Set(popup.transform.Find("Heading").GetComponent<I2Tags>(), "m_variableArray", new[] { new I2Variable { m_tag = "PLAYERNAME", m_context = new VariableContext(playerName) } });

		// The Quickstep card's click (DanceShopFtue.RemoveFingerPointer) and the info panel's close move it on.
		ftue.m_StateNodeList = new FtueScene.StateNode[0];
		TutorialLiveRound.Node(ftue, FtueStoreState.FTUEState.DanceShop,
			TutorialLiveRound.SubState("0100_DanceShopWelcome", (manager, "SetupDanceShop", null), (blocker, "SetActive", true), (shopFtue, "OverrideShopText", 1), (shopFtue, "ShowFingerOnOkayButton", null)),
			TutorialLiveRound.SubState("0200_ScrollToQuickstep", (shopFtue, "OverrideShopText", 2), (shopFtue, "OverrideDanceShopButtons", null), (shopFtue, "ScrollRightmost", null)),
			TutorialLiveRound.SubState("0300_QuickstepInfo", (shopFtue, "OverrideShopText", 3), (shopFtue, "ShowFingerOnCloseButton", null)));
		return ftue;
	}
}
