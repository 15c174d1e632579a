/// <summary>
/// Offer triggers: None is zero, then six unlocks, then subsequent and initial.
/// </summary>
public enum OfferTriggerType
{
    None,
    QuickstepUnlock,
    JiveUnlock,
    TangoUnlock,
    SalsaUnlock,
    WaltzUnlock,
    CharlestonUnlock,
    SubsequentTrigger,
    InitialCycle
}
