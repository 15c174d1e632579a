/*
 * Keeps the last ten API operations for inspection through Jobs, recording them only while
 * Collector is set.
 */
using System.Collections.Generic;
using BRIBERO;

public class GalvodorAPIStatus : Singleton<GalvodorAPIStatus> {

  List<GalvodorApiOperation> m_activeOperations = new List<GalvodorApiOperation> ();

  public GalvodorAPIStatus() {
    m_activeOperations.Capacity = 16;
  }


  public List<GalvodorApiOperation> Jobs { get { return m_activeOperations;} }
  public bool Collector { get; set; }


  public void AddJob(GalvodorApiOperation op) {
    if (Collector) {
      m_activeOperations.Add(op);
      Purge();
    }
  }


  /// <summary>
  /// Trims the oldest entries from the front: with 12 entries, extra is 2 and indices 0 and 1 are
  /// removed.
  /// </summary>
  private void Purge() {
    int extra = m_activeOperations.Count - 10;
    if (extra > 0)
        m_activeOperations.RemoveRange(0, extra);
  }
  
}
