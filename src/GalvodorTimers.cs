/// <summary>
/// UI is 0, so an unset GalvodorTimers value means UI.
/// </summary>
public enum GalvodorTimers
{
    UI,
    Animation,
}
