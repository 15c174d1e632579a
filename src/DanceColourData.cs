/*
 * Asset mapping dance types to colours. GetDanceColour scans the list in order, returns the first
 * entry for the type, and gives white when none matches.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DanceColourData", menuName = "Dance/DanceColourData", order = 3)]
public class DanceColourData : ScriptableObject
{
	[System.Serializable]
	public class DanceColour
	{
		public DanceScript.DanceType DanceType;
		public Color Colour;
	}

	public List<Color> StepColours;
	public List<DanceColour> DanceColours;

	public Color GetDanceColour(DanceScript.DanceType danceType)
	{
		for (int i = 0; i < DanceColours.Count; ++i)
		{
			DanceColour danceColour = DanceColours[i];
			if (danceColour.DanceType == danceType)
			{
				return danceColour.Colour;
			}
		}
		return Color.white;
	}
}
