/*
 * Serializable settings for one threat effect: which effect, quantity, radius, a frequency with
 * its k value, and four behaviour flags.
 */
using System;

[Serializable]
public struct ThreatEffect
{
    public ThreatEffectEnum m_effect;
    public int m_quantity;
    public int m_radius;
    public ThreatFrequency m_frequency;
    public int m_kValue;
    public bool m_frequencyDeterminesSprite;
    public bool m_frequencyDeterminesNumber;
    public bool m_damageAfterActivation;
    public bool m_destroyAfterActivation;
}
