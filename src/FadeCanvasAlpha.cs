/*
 * Applies the fade by copying the current value into the canvas group's alpha.
 */
using UnityEngine;

public class FadeCanvasAlpha : FadeCanvasBase
{
    protected override void ApplyFade()
    {
        m_canvasGroup.alpha = m_currentValue;
    }
}
