/*
 * Posts the receive or open sound for a gacha type on the main camera object, looking the event
 * name up by type in two fixed tables.
 */
using UnityEngine;
using System.Collections.Generic;
using BRIBERO;

// Gacha SFX manager, plays different SFX when different types of gacha are opened
public class GachaSFX : MonoBehaviour
{
	/// <summary>
	/// All seven types map to the same event name in each table, so the type changes no sound. A
	/// type missing from a table makes the lookup throw KeyNotFoundException.
	/// </summary>
	private Dictionary<GachaType, string> m_gachaReceive = new Dictionary<GachaType, string>()
	{ 
		{ GachaType.Free, "ui_ECL_gacha_receive" },
		{ GachaType.OneStar, "ui_ECL_gacha_receive" },
		{ GachaType.TwoStars, "ui_ECL_gacha_receive" },
		{ GachaType.ThreeStars, "ui_ECL_gacha_receive" },
		{ GachaType.Premium1, "ui_ECL_gacha_receive" },
		{ GachaType.Premium2, "ui_ECL_gacha_receive" },
		{ GachaType.Premium3, "ui_ECL_gacha_receive" }
	};
	
	private Dictionary<GachaType, string> m_gachaOpen = new Dictionary<GachaType, string>()
	{ 
		{ GachaType.Free, "ui_ECL_gacha_open" },
		{ GachaType.OneStar, "ui_ECL_gacha_open" },
		{ GachaType.TwoStars, "ui_ECL_gacha_open" },
		{ GachaType.ThreeStars, "ui_ECL_gacha_open" },
		{ GachaType.Premium1, "ui_ECL_gacha_open" },
		{ GachaType.Premium2, "ui_ECL_gacha_open" },
		{ GachaType.Premium3, "ui_ECL_gacha_open" }
	};

	// plays a sound effect
	public void GachaReceiveSFX(GachaType type)
	{
		AkSoundEngine.PostEvent(m_gachaReceive[type], WwiseAudioEvent.DefaultSoundObject);
	}
	
	// plays a sound effect
	public void GachaOpenSFX(GachaType type)
	{
		AkSoundEngine.PostEvent(m_gachaOpen[type], WwiseAudioEvent.DefaultSoundObject);
	}
}
