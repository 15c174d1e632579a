/// <summary>
/// Three camera composition choices; Default comes first, so it is the zero value.
/// </summary>
public enum CameraCompositionPreference
{
    Default,
    ForceRTT,
    ForceNative,
}
