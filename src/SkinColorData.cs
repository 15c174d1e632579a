/*
 * Defines serializable skin colours, each a high and a low colour, stored by string key in a
 * container that SkinColourData loads through SerializableContainer.
 */
using System;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

[Serializable]
public class SkinColour
{
	public Color m_colourHigh;

	public Color m_colourLow;
}


[Serializable]
public class SkinColourContainer
{
	
	public XDictionary<string, SkinColour> m_skinColours;
	
}

public class SkinColourData : SerializableContainer<SkinColourContainer>
{
}
