// The stats screen's way in and out: the red room's button that opens it on the dance cards,
// its back buttons (to the dance cards, to the red room), and the move card that a dance's card lists
// its moves with (DanceCardScript: name, image, level, meter, background, the move's tile, the
// overlay of a move not owned).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class MapStats
{
	public static void Add(StatsScreenScript stats, GameObject map)
	{
		stats.gameObject.SetActive(false);
		Button open = Placeholders.Child<Button>(map.transform.Find("RedRoom").gameObject, "StatsButton");
		Placeholders.Wire(open.onClick, stats.gameObject, "SetActive", true);
		Placeholders.Wire(open.onClick, stats, "PopulateDancesOnEvent");
		Placeholders.Wire(stats.m_backToRedroomButton.GetComponent<Button>().onClick, stats.gameObject, "SetActive", false);
		Placeholders.Wire(stats.m_backToDancesButton.GetComponent<Button>().onClick, stats, "PopulateDances");

		stats.m_danceImages.m_backgroundColours = new Dictionary<int, Color>();
		stats.m_danceImages.m_gems = new Dictionary<GameManager.CoreLoopObjectiveType, Sprite>();
		GameObject move = stats.m_movePrefab;
		DanceCardScript card = move.AddComponent<DanceCardScript>();
		card.m_moveName = Placeholders.Child<Text>(move, "Name");
		card.m_moveImage = Placeholders.Child<Image>(move, "Image");
		card.m_subStatMeter = Placeholders.Child<Image>(move, "Meter");
		card.m_subStatText = Placeholders.Child<Text>(move, "SubStat");
		card.m_levelText = Placeholders.Child<Text>(move, "Level");
		card.m_cardBackground = Placeholders.Child<Image>(move, "Background");
		card.m_tileObject = Placeholders.Child<Image>(move, "Tile");
		card.m_disabled = Placeholders.Child(move, "NotOwned");
		card.m_disabled.SetActive(false);
	}
}
