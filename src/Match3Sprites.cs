/*
 * Holds sprite arrays that the board code indexes by tile colour, one array for each tile look.
 */
using FullInspector;
using UnityEngine;

public class Match3Sprites : BaseBehavior
{
    public Sprite[] m_normal;
    public Sprite[] m_horizontalBomb;
    public Sprite[] m_verticalBomb;
    public Sprite[] m_cornerBomb;
    public Sprite[] m_colourBomb;
    public Sprite[] m_multiplier;
    public Sprite[] m_bombCountdown;
}
