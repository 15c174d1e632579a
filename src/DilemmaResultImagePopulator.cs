/*
 * Shows one reward's icon by looking up its type in the icon table and overriding the image
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class DilemmaResultImagePopulator : MonoBehaviour 
{
	public DilemmaResultIconLookup m_iconLookup;
	public Image m_resultImage;
	
	public void Populate(DilemmaInstance dilemma, Dilemma.Reward reward)
	{
		Sprite sprite = m_iconLookup.m_resultIcons[reward.m_type];
		m_resultImage.overrideSprite = sprite;
	}
}
