/// <summary>
/// Fourteen pro dancer abilities in a fixed order; Nothing is zero, so a field that is never set
/// reads as Nothing.
/// </summary>
public enum ProDancerAbilityType
{
    Nothing,
    TrainingExtraMoves,
    RehearsalExtraMoves,
    LiveShowExtraMoves,
    TrainingFirstStep,
    RehearsalFanBoost,
    LiveShowFanBoost,
    DanceFanBoost,
    LongerBombTimers,
    FasterEnergyRecovery,
    StressTileMatching,
    NoStressTiles,
    HigherEnergyCap,
    DoubleExperienceOnMove
}
