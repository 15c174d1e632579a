/*
 * Holds the default, rare and legendary dress-level gradient tables.
 */
using FullInspector;

public class DressLevelParameters : BaseBehavior
{
  public StatGradientsBehaviour m_dressLevelGradients;
  public StatGradientsBehaviour m_dressLevelGradientsRare;
  public StatGradientsBehaviour m_dressLevelGradientsLegendary;
}
