/// <summary>
/// Bit flags with one bit each, so several tags can be combined with bitwise OR.
/// </summary>
public enum LogTag
{
    General = 1 << 0,
    Analytics = 1 << 1,
    GalvodorAPI = 1 << 2,
    Loading = 1 << 3,
    Rendering = 1 << 4,
    Audio = 1 << 5,
    Customisation = 1 << 6,
    FTUE = 1 << 7,
    Rewards = 1 << 8,
    Profile = 1 << 9,
}
