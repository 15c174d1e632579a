/*
 * Plain data for an unlocked move card: its move, background colour and gem sprite.
 */
using UnityEngine;

public class UnlockedCard : System.Object {
	public DanceScript.MoveType m_moveType;
	public Color m_backgroundColour;
	public Sprite m_gemSprite;
}
