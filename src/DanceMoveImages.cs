/*
 * Resolves a sprite for a dance move: the move's own image if one is set, otherwise the image of
 * the Quickstep move at the same pool index, otherwise m_defaultImage.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

public class DanceMoveImages : BaseBehavior
{
	[SerializeField]
	public Dictionary<DanceScript.MoveType, Sprite> m_moveImages;
	public Sprite m_defaultImage;

	public Sprite SafeGetImage(DanceScript.MoveType moveType)
	{
		if (m_moveImages != null && m_moveImages.ContainsKey(moveType) && m_moveImages[moveType] != null)
		{
			return m_moveImages[moveType];
		}
		else
		{
			// note: This relies on the index of each move being constant across all dances!!!!!!
			int index = DanceScript.DanceMoveToDanceMoveIndex(moveType);
			// A move from any other dance is mapped to the Quickstep move at its index, so
			// Quickstep images can stand in for it.
			List<DanceScript.MoveType> moveTypes = DanceScript.GetMovesPoolForDance(DanceScript.DanceType.Quickstep);
			var dummyMoveType = moveTypes[index];

			if (m_moveImages != null && m_moveImages.ContainsKey(dummyMoveType) && m_moveImages[dummyMoveType] != null)
			{
				return m_moveImages[dummyMoveType];
			}
			else
			{
				return m_defaultImage;
			}
		}
	}
}
