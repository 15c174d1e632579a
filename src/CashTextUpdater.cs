/*
 * Counts a Text label's displayed hard-currency figure toward the player's balance a little each
 * frame instead of jumping straight to it. While GameStateVariables holds a non-negative display
 * override, that override becomes the goal. If the override lies below both the balance and the
 * shown figure, the label is set to it at once. StableValue reports whether the shown figure has
 * reached its goal, and CurrencyGemTargetPanel reads it to decide when it may close.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CashTextUpdater : MonoBehaviour
{
    [Inject]
    private PlayerProfile m_playerProfile = null;

    [Inject]
    private GameStateVariables m_gameStateVariables = null;

    /// <summary>
    /// Normal tuning is a flat speed, a rate on the remaining gap and an extra share of that gap;
    /// the m_overridden fields replace all three while an override is active.
    /// </summary>
    [SerializeField]
    private int m_constantSpeed = 10;
    [SerializeField]
    private float m_speedMultiplier = 0.85f;

    [SerializeField]
    private float m_valueDifferenceConstantSpeedMultiplier = 0.2f;

    float m_overriddenConstantSpeed = 20.0f;
    float m_overriddenSpeedMultiplier = 1.0f;
    float m_overriddenDifferenceConstantSpeedMultiplier = 0.6f;

    Text m_buttonText;
    float m_targetValue;
    float m_currentValue;

    public bool StableValue { get; set; }

    /// <summary>
    /// Requires a Text component on this same object, because every other method writes to it.
    /// </summary>
    void Awake()
    {
        m_buttonText = GetComponent<Text>();
    }

    void OnEnable()
    {
        if (m_playerProfile == null)
            m_playerProfile = FindObjectOfType<PlayerProfile>();

        if (m_playerProfile != null)
            m_targetValue = m_playerProfile.HardCurrency;

        // A value of -1 or below means no override; a non-negative one wins over the balance, so
        // re-enabling mid-effect shows the pinned figure.
        if (m_gameStateVariables.m_hardCurrencyDisplayTargetOverride >= 0)
            m_targetValue = m_gameStateVariables.m_hardCurrencyDisplayTargetOverride;

        m_currentValue = m_targetValue;
        m_buttonText.text = Mathf.RoundToInt(m_currentValue).ToString("N0");
    }

    /// <summary>
    /// Moves m_currentValue one frame's step toward target and never past it. With the serialized
    /// defaults, current 0, target 100 and deltaTime 0.1, the per-frame factor is 0.085 and the
    /// step is (100 + 10) * 0.085 + 100 * 0.2 * 0.085 = 11.05, so the label shows 11. The gap terms
    /// close large gaps fast, and the flat term keeps small gaps from stalling.
    /// </summary>
    void UpdateCurrentCurrency(float target)
    {
        float delta = target - m_currentValue;

        float perFrameSpeedMultiplier = Time.deltaTime * m_speedMultiplier;

        float differenceMultiplier = m_valueDifferenceConstantSpeedMultiplier;
        float constantSpeed = m_constantSpeed;

        if (m_gameStateVariables.m_hardCurrencyDisplayTargetOverride >= 0)
        {
            perFrameSpeedMultiplier = Time.deltaTime * m_overriddenSpeedMultiplier;
            differenceMultiplier = m_overriddenDifferenceConstantSpeedMultiplier;
            constantSpeed = m_overriddenConstantSpeed;
        }

        if (m_currentValue < target)
        {
            m_currentValue += (delta + constantSpeed) * perFrameSpeedMultiplier + delta * differenceMultiplier * perFrameSpeedMultiplier;
            m_currentValue = Mathf.Min(m_currentValue, target);
        }
        else if (m_currentValue > target)
        {
            m_currentValue += (delta - constantSpeed) * perFrameSpeedMultiplier + delta * differenceMultiplier * perFrameSpeedMultiplier;
            m_currentValue = Mathf.Max(m_currentValue, target);
        }

        m_buttonText.text = Mathf.RoundToInt(m_currentValue).ToString("N0");
    }

    void Update()
    {
        if (m_playerProfile != null)
        {
            int newTarget = m_playerProfile.HardCurrency;

            if (m_targetValue != newTarget)
                m_targetValue = newTarget;
        }

        if (m_gameStateVariables.m_hardCurrencyDisplayTargetOverride >= 0)
        {
            if (m_gameStateVariables.m_hardCurrencyDisplayTargetOverride != m_currentValue)
            {
                StableValue = false;

                int roundedTarget = Mathf.RoundToInt(m_targetValue);

                // Drops instead of counting: override 50 with balance 80 and shown 70 displays 50
                // at once.
                if (m_gameStateVariables.m_hardCurrencyDisplayTargetOverride < roundedTarget
                    && m_gameStateVariables.m_hardCurrencyDisplayTargetOverride < m_currentValue)
                {
                    m_currentValue = m_gameStateVariables.m_hardCurrencyDisplayTargetOverride;
                    m_buttonText.text = m_gameStateVariables.m_hardCurrencyDisplayTargetOverride.ToString("N0");
                }
                else
                {
                    float currencyGoal = m_gameStateVariables.m_hardCurrencyDisplayTargetOverride;
                    // Unless the override may get ahead, the goal is capped at the rounded
                    // balance; StableValue then stays false while the figure is held below the
                    // override.
                    if (!m_gameStateVariables.m_hardCurrencyOverrideCanGetAhead)
                        currencyGoal = Mathf.Min(roundedTarget, m_gameStateVariables.m_hardCurrencyDisplayTargetOverride);

                    UpdateCurrentCurrency(currencyGoal);
                }
            }
            else
            {
                StableValue = true;
            }
        }
        else if (m_currentValue != m_targetValue)
        {
            UpdateCurrentCurrency(m_targetValue);
            StableValue = false;
        }
        else
        {
            StableValue = true;
        }
    }
}
