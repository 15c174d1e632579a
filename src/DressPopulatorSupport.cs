/*
 * Inspector-serialized holder pairing a DressStringPopulator.DressLabels value with a
 * DressStringPopulator reference.
 */
using FullSerializer;
using FullInspector;
using UnityEngine;

public class DressPopulatorSupport : BaseBehavior
{
    ///////////////////
    // Serialized data

	[SerializeField]
	public DressStringPopulator.DressLabels m_labels;

	[SerializeField]
	public DressStringPopulator m_populator;
}
