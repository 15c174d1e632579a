/// <summary>
/// Server side costs and chemistry strengths for a pro dancer.
/// </summary>
[System.Serializable]
public class ProDancerCosts
{
  /// <summary>
  /// Matched to a dancer by id on the server side. Each strength entry gives a level's cumulative
  /// chemistry threshold and its full cost.
  /// </summary>
  public string m_proID;
  public int m_buyCost;
  public int m_swapCost;
  public ProDancerStrength[] m_strengths;
}
