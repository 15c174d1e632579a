/*
 * Registers each icon key of this IconsForText as a global I2 tag whose value comes from a
 * callback. Any text resolving such a tag while it is the current TextWithIcon gets an inline icon
 * from this shared set.
 */
using System.Collections.Generic;
using System.Text;
using UI.Sources;
using UnityEngine;
using UnityEngine.Events;

public class GlobalIconsForText : IconsForText 
{
	LocalizationVariableEvent m_variableEvent = new LocalizationVariableEvent();

	void Start()
	{
		PopulateGlobalI2Variables();
	}

	void PopulateGlobalI2Variables()
	{
		m_variableEvent.AddListener(I2SubstituteIcon);
		foreach (KeyValuePair<string, IconForText> i in m_icons)
		{
			I2Tags.SetGlobalVariable(i.Key, m_variableEvent);
		}
	}

	public void I2SubstituteIcon(string variable, StringBuilder builder)
	{
		if (TextWithIcon.m_currentlyPopulatingDynamicText != null)
		{
			var text = (TextWithIcon.m_currentlyPopulatingDynamicText as TextWithIcon);
			if (text != null)
			{
				var iconsForText = text.m_iconsForText;
				// Borrows this icon set for one clone, then restores the text's own set; a text
				// that had none keeps this one afterwards.
				text.m_iconsForText = this;

				text.I2Image(variable, builder);
				if (iconsForText != null)
				{
					text.m_iconsForText = iconsForText;
				}
			}
		}
	}
}
