/*
 * Sets m_objectToEnable active or inactive after a delay in seconds, using a coroutine on this
 * component. Each call runs its own timer, so overlapping calls apply in the order their delays
 * end.
 */
using System.Collections;
using UnityEngine;

public class EnableObject : MonoBehaviour
{
	[SerializeField]
    GameObject m_objectToEnable;
	
	public void SetEnableObject(float time)
	{
		StartCoroutine(WaitToEnable(time, true));
	}

	public void SetDisableObject(float time)
	{
		StartCoroutine(WaitToEnable(time, false));
	}

	IEnumerator WaitToEnable(float time, bool toEnable)
	{
		yield return new WaitForSeconds(time);
        m_objectToEnable.SetActive(toEnable);
	}
}
