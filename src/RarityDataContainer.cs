/*
 * Exposes per-rarity display colours through a static Instance that is set in Start, so Instance
 * is null before then.
 */
using UnityEngine;
using FullInspector;
using BRIBERO;

public class RarityDataContainer : BaseBehavior
{
	[System.Serializable]
	public class RarityData {
		public Color m_color;
	}

	private static RarityDataContainer m_instance;
	public XDictionary<ItemRarity, RarityData> m_rarityData;

	public static RarityDataContainer Instance {
		get {
			return m_instance;
		}
	}

	// Use this for initialization
	void Start () {
		m_instance = this;
	}
}
