/*
 * Marks a spawned emoticon with its inspector-set Good or Bad type and a settable spawn index that
 * other code can read.
 */
using UnityEngine;
using Zenject;
using BRIBERO;

public class EmoticonScript : MonoBehaviour
{
	public enum EmoticonType
	{
		Good,
		Bad,
	}

	public int SpawnIndex { get; set; }

	[SerializeField]
	private EmoticonType m_emoticonType;

	public EmoticonType GetEmoticonType()
	{
		return m_emoticonType;
	}
}
