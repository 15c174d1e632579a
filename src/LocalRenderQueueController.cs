using System;
using System.Collections.Generic;

/// <summary>
/// Gives each kind of swap operation on a character its CharacterLayerLink, so every part of a
/// character draws in a fixed order from one base render queue. A kind with no link set up draws
/// at the base queue with no layer mask.
/// </summary>
public class LocalRenderQueueController : BRIBERO.Singleton<LocalRenderQueueController>
{
	public List<CharacterLayerLink> m_links = new List<CharacterLayerLink>();

	public bool GetLayerMask(CharacterCustomisation character, SwapOperation operation, out CharacterLayerLink link)
	{
		string operationType = operation.GetType().Name;
		link = m_links.Find(l => l.m_operationType == operationType);
		if (link == null)
		{
			link = new CharacterLayerLink { m_operationType = operationType };
		}
		return true;
	}

	public string[] GetRenderLayers(string layerMaskAndKeywords)
	{
		return layerMaskAndKeywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
