/*
 * Holds named reference Images and hands out clones parented under a given text object for inline
 * icons. Lookup tries the serialized tag array first and then the keyed dictionary. Each clone is
 * instantiated, parented without keeping its world position, and activated, and the caller holds
 * the new object.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class IconsForText : BaseBehavior
{
	[Serializable]
	public class IconForText
	{
		public Image m_referenceImage;
	}

	[Serializable]
	public class IconArrayEntry
	{
		public string m_tag;
		public Image m_referenceImage;
	}

	[SerializeField]
	protected Dictionary<string, IconForText> m_icons;

	[SerializeField]
	private IconArrayEntry[] m_iconArray;

	public Image CloneImage(string imageName, GameObject textWithIcon)
	{
		if (m_iconArray != null)
		{
			for (int i = 0; i < m_iconArray.Length; ++i)
			{
				if (m_iconArray[i].m_tag == imageName)
				{
					// A matching tag with no image ends the search with null instead of trying the
					// dictionary.
					if (m_iconArray[i].m_referenceImage == null) return null;

					var newObject = Instantiate(m_iconArray[i].m_referenceImage);
					newObject.transform.SetParent(textWithIcon.transform, false);
					newObject.gameObject.SetActive(true);
					return newObject;
				}
			}
		}
		// Fall back on old system
		if (m_icons == null || !m_icons.ContainsKey(imageName)) return null;

		IconForText imageInternal = m_icons[imageName];
		if (imageInternal == null || imageInternal.m_referenceImage == null) {
			return null;
		}

		var newImage = Instantiate(imageInternal.m_referenceImage);
		newImage.transform.SetParent(textWithIcon.transform, false);
		newImage.gameObject.SetActive(true);
		return newImage;
	}
}
