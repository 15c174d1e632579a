/*
 * Draws nothing, because its mesh is cleared, while still remaining a UI Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class InvisibleTouchArea : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
