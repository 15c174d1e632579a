/*
 * Picks the colour for an objective type from an array, then from a dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class ObjectiveColours : BaseBehavior {

	[SerializeField]
	private Dictionary<GameManager.CoreLoopObjectiveType,Color> m_objectiveColours;

	[SerializeField]
	private Color[] m_colourArray;

	/// <summary>
	/// The array entry at the enum's integer value wins, so type 2 needs at least three colours;
	/// otherwise the dictionary is used, and white only when neither is set.
	/// </summary>
	public Color FindColour(GameManager.CoreLoopObjectiveType objectiveType)
	{
		int index = (int)objectiveType;
		if (m_colourArray != null && m_colourArray.Length > index) {
			return m_colourArray [index];
		}

		if (m_objectiveColours != null) {
			return m_objectiveColours [objectiveType];
		}

		return Color.white;
	}
}
