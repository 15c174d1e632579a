/*
 * Exposes an inspector-assigned array of Unity objects through a getter-only property.
 */
using System;
using UnityEngine;

public class LoadedObjectCache : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.Object[] m_objects;

	public UnityEngine.Object[] Objects
	{
		get
		{
			return m_objects;
		}
	}
}
