/*
 * Acts once on Start according to the inspector-chosen action. Only ReduceEnergyByCoreLoopDance
 * makes a call; None and unknown values return immediately.
 */
using UnityEngine;

public class EnergyReduction : MonoBehaviour
{
  public ActionEnum m_actionType;

  #region Enum
  public enum ActionEnum
  {
    None = 0,
    ReduceEnergyByCoreLoopDance = 1
  }
  #endregion

  private void Start()
  {
    switch (m_actionType)
    {
      case ActionEnum.ReduceEnergyByCoreLoopDance:
        ReduceEnergyFromDancing();
        break;
      case ActionEnum.None:
      default:
        return;
    }
  }

  void ReduceEnergyFromDancing()
  {
  }
}
