/*
 * At Start, deactivates its GameObject whenever the Google Play flag is set.
 */
using UnityEngine;

public class DisableForPlatform : MonoBehaviour
{
	public bool m_amazon;
	public bool m_googleplay;
	public bool m_ios;
	public bool m_editor;

	void Start ()
	{
		if (m_googleplay)
		{
			gameObject.SetActive(false);
			return;
		}
	}
}
