/*
 * Holds inspector-assigned UI references for a dance move card: tile image, count, move name,
 * level and substat slider.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class DanceMoveCardScript : MonoBehaviour
{
  public Image m_tileImage;
  public Text m_tileCountText;
  [Space(10)]
  public Text m_moveText;
  public Text m_currentLevel;
  public Slider m_subStat;
}
