/// <summary>
/// Eight advert placements; Gacha is zero, so an unset value means Gacha.
/// </summary>
public enum GalvodorAdvertManagerPlacement
{
    Gacha,
    ExtraMoves,
    EnergyTraining,
    EnergyDressRehearsal,
    EnergyHUD,
    Dilemma,
    Respin,
    Debug
}
