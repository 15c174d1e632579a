// The wardrobe's hint on an unowned dress: choosing a dress the player doesn't own leaves
// it unworn and the wardrobe's m_unobtainedDressChosen opens the popup window saying where it is won
// (PopupTrigger through the global PopupWindowManager), closed with its OK button.
using System.Collections.Generic;
using UnityEngine.Events;

public static class WardrobeDressHint
{
	public static void Add(WardrobeContentPopulator wardrobe)
	{
		PopupTrigger hint = Placeholders.Child<PopupTrigger>(wardrobe.gameObject, "UnobtainedDressHint");
		hint.m_localisationTermHeading = "DRESS_NOT_OWNED";
		hint.m_localisationTermBody = "DRESS_NOT_OWNED_GACHA";
		hint.m_freezeTime = false;
		hint.m_buttons = new List<PopupPanelScript.ButtonEvent> { new PopupPanelScript.ButtonEvent { m_buttonID = PopupPanelScript.ButtonID.OK, m_buttonEvent = new UnityEvent() } };
		var chosen = new UnityEvent();
		Placeholders.Wire(chosen, hint, "OpenPopupWindow");
		Placeholders.Set(wardrobe, "m_unobtainedDressChosen", chosen);
	}
}
