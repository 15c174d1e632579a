/// <summary>
/// Three mode labels: Simple_Mode is zero, Large_Mode one, MultiPosition_Mode two.
/// </summary>
public enum MultiPositionTypeLabel
{
    Simple_Mode,
    Large_Mode,
    MultiPosition_Mode
}
