// The music's sound manager (RepetitivePreventScript: a round's, the menu's and the show's track for
// each dance, for the US and IN stores), and the map's music and audio state, set when the map transitions in.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class MapMusic
{
	public static void Add(GameObject package, UnityEvent transitionIn)
	{
		SoundManager(package);
		WwiseAudioEvent audio = Placeholders.Child<WwiseAudioEvent>(package, "Audio");
		Placeholders.Wire(transitionIn, audio, "GameState", "Menu");
		Placeholders.Wire(transitionIn, audio, "PlayMusic", "Menu_Quickstep1");
	}

	public static RepetitivePreventScript SoundManager(GameObject parent)
	{
		RepetitivePreventScript sound = Placeholders.Child<RepetitivePreventScript>(parent, "SoundManager");
		sound.m_musicMatch3List = new Dictionary<DanceScript.DanceType, RepetitivePreventScript.TrackSKU[]>();
		sound.m_musicMenuList = new Dictionary<DanceScript.DanceType, RepetitivePreventScript.TrackSKU[]>();
		sound.m_musicSundayList = new Dictionary<DanceScript.DanceType, RepetitivePreventScript.TrackSKU[]>();
		foreach (DanceScript.DanceType type in System.Enum.GetValues(typeof(DanceScript.DanceType)))
		{
			sound.m_musicMatch3List[type] = Track("Match3Start_" + type + "1");
			sound.m_musicMenuList[type] = Track("Menu_" + type + "1");
			sound.m_musicSundayList[type] = Track("Sunday_" + type + "1");
		}
		return sound;
	}

	static RepetitivePreventScript.TrackSKU[] Track(string name) =>
		new[] { new RepetitivePreventScript.TrackSKU { m_Sku = RepetitivePreventScript.MusicSKU.US | RepetitivePreventScript.MusicSKU.IN, m_MusicName = name } };
}
