/*
 * Table from reward type to the sprite drawn for that reward.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

public class DilemmaResultIconLookup : BaseBehavior 
{
	public Dictionary<Dilemma.DilemmaRewardType, Sprite> m_resultIcons;
}
