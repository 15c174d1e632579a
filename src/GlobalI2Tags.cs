/*
 * At Start, publishes the injected profile's partner dancer name as the global tag PRO_DANCER_NAME
 * when a partner exists.
 */
using UnityEngine;
using Zenject;

public class GlobalI2Tags : MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;

	void Start ()
	{
		var dancer = m_playerProfile.PartnerProDancer;
		if (dancer != null)
		{
			I2Tags.SetGlobalVariable("PRO_DANCER_NAME", dancer.m_name);
		}
	}
}
