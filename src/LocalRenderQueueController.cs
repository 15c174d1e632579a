using System;
using System.Collections.Generic;

/// <summary>
/// Gives each kind of swap operation on a character its CharacterLayerLink, so every part of a
/// character draws in a fixed order from one base render queue. A kind with no link set up gets the
/// next step above the links so far, with no layer mask. A link is held by one operation of a
/// character at a time: another operation of that kind is refused until the holder completes.
/// </summary>
public class LocalRenderQueueController : BRIBERO.Singleton<LocalRenderQueueController>
{
	public List<CharacterLayerLink> m_links = new List<CharacterLayerLink>();

	private Dictionary<object, Dictionary<CharacterLayerLink, SwapOperation>> m_holders = new Dictionary<object, Dictionary<CharacterLayerLink, SwapOperation>>();

	public bool GetLayerMask(CharacterCustomisation character, SwapOperation operation, out CharacterLayerLink link)
	{
		string operationType = operation.GetType().Name;
		link = m_links.Find(l => l.m_operationType == operationType);
		if (link == null)
		{
			int renderQueueInc = 0;
			foreach (CharacterLayerLink l in m_links)
				renderQueueInc = Math.Max(renderQueueInc, l.m_renderQueueInc + 1);
			link = new CharacterLayerLink { m_operationType = operationType, m_renderQueueInc = renderQueueInc };
			m_links.Add(link);
		}

		object key = (object)character ?? this;
		Dictionary<CharacterLayerLink, SwapOperation> held;
		if (!m_holders.TryGetValue(key, out held))
		{
			held = new Dictionary<CharacterLayerLink, SwapOperation>();
			m_holders[key] = held;
		}
		SwapOperation holder;
		if (held.TryGetValue(link, out holder) && holder != operation && !holder.IsCompleted)
		{
			return false;
		}
		held[link] = operation;
		return true;
	}

	public string[] GetRenderLayers(string layerMaskAndKeywords)
	{
		return layerMaskAndKeywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
