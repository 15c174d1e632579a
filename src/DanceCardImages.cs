/*
 * Holds inspector-filled sprite and colour tables for dance cards, and its getters return a logo
 * by dance type. When the type has no entry or its sprite is null, they fall back to the Quickstep
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class DanceCardImages : BaseBehavior
{
	[SerializeField]
	public Dictionary<DanceScript.DanceType, Sprite> m_logoImages;

	[SerializeField]
	public Dictionary<DanceScript.DanceType, Sprite> m_logoImagesUnlocked;

	[SerializeField]
	public Dictionary<DanceScript.DanceType, Sprite> m_trainingLogoImages;

	[SerializeField]
	public Dictionary<int, Color> m_backgroundColours;

	[SerializeField]
	public Dictionary<GameManager.CoreLoopObjectiveType , Sprite> m_gems;

	public Sprite SafeGetLogoImage(DanceScript.DanceType danceType)
	{
		if (m_logoImages.ContainsKey(danceType) && m_logoImages[danceType] != null)
		{
			return m_logoImages[danceType];
		}
		// If Quickstep itself has no key, this indexer throws KeyNotFoundException; a null
		// Quickstep sprite is returned as null.
		return m_logoImages[DanceScript.DanceType.Quickstep];
	}

	public Sprite SafeGetUnlockedTrainingLogo(DanceScript.DanceType danceType)
	{
		if (m_trainingLogoImages.ContainsKey(danceType) && m_trainingLogoImages[danceType] != null)
		{
			return m_trainingLogoImages[danceType];
		}
		// Same fallback rule as SafeGetLogoImage, applied to the training table.
		return m_trainingLogoImages[DanceScript.DanceType.Quickstep];
	}

	public Sprite SafeGetUnlockedLogoImage(DanceScript.DanceType danceType)
	{
		if (m_logoImagesUnlocked.ContainsKey(danceType) && m_logoImagesUnlocked[danceType] != null)
		{
			return m_logoImagesUnlocked[danceType];
		}
		// Same fallback rule again, against the unlocked-logo table.
		return m_logoImagesUnlocked[DanceScript.DanceType.Quickstep];
	}
}
