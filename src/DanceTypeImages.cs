/*
 * Maps dance types to sprites, returning m_defaultImage when a type has no entry or its entry is
 * null.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

public class DanceTypeImages : BaseBehavior {

	public Sprite m_defaultImage;

    [SerializeField]
    public Dictionary<DanceScript.DanceType, Sprite> m_danceImages;

	public Sprite SafeGetImage(DanceScript.DanceType danceType) {
		if (m_danceImages.ContainsKey(danceType) && m_danceImages[danceType] != null) {
			return m_danceImages[danceType];
		}
		return m_defaultImage;
	}
}
