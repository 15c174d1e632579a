/*
 * UI Graphic whose mesh is always cleared, so it draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerformanceOverlay : Graphic
{
    #region C
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    #endregion
}
