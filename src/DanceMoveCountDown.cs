/*
 * Drains a slider from 1 to 0 over m_TimeAvailable seconds after each enable, pausing while the
 * shop spinner is active or after StopCountDown. It raises m_ValueHitZero once when the slider
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DanceMoveCountDown : MonoBehaviour
{
    public Slider slider;
    public UnityEvent m_ValueHitZero;
    private bool isZero;
    private bool isCountDown;

    public float m_TimeAvailable;
    private float t;

    private void OnEnable()
    {
        isZero = false;
        isCountDown = true;
        t = 1;
        slider.value = t;
    }

    private void Update()
    {
        if (!ShopManager.GetInstance().IsSpinnerActive())
        {
            if (slider.value > 0 && isCountDown)
            {
                // Dividing by the duration makes t fall by one over m_TimeAvailable seconds; with
                // 5 seconds at 60 frames per second, about 0.0033 per frame.
                t -= Time.deltaTime/m_TimeAvailable;
                // Mathf.Lerp clamps t to 0..1, so an overshoot below zero yields exactly 0 and the
                // equality check below can succeed.
                slider.value = Mathf.Lerp(0, 1, t);
            }

            if (slider.value == 0 && !isZero)
            {
                ToggleHitZeroEvent();
                // Stays true until the next enable, so the event fires once per run.
                isZero = true;
            }
        }
    }

    public void StartCountDown()
    {
        isCountDown = true;
    }

    public void StopCountDown()
    {
        isCountDown = false;
    }

    private void ToggleHitZeroEvent()
    {
        m_ValueHitZero.Invoke();
    }
}
