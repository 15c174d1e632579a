/*
 * Plain data component holding fill, ambient, key and rim colours, plus light strength and
 * position values, for other code to read.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightColour : MonoBehaviour
{
	public Color m_fill;
	public Color m_ambient;
	public Color m_key;
	public float m_lightPower;
	public float m_lightX;
	public float m_lightY;
	public float m_lightZ;
	public float m_rimPower;
	public Color m_topRim;
	public Color m_botRim;
}
