/*
 * Asset type holding dilemmas with their shared source and an optional randomiser type that
 * overrides each choice's own.
 */
using System.Collections.Generic;

using UnityEngine;

using FullInspector;

using BRIBERO.XML;

[System.Serializable]
public class DilemmaContainer
{
	public Dilemma.DilemmaSource 			m_dilemmaSource;
	public Dilemma.ChoiceRandomiserType 	m_forceRandomiserType;
	public List<Dilemma> 					m_dilemmas;
}

public class DilemmaData : SerializableContainer<DilemmaContainer>
{
}
