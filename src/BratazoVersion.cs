/// <summary>
/// Static strings holding a full build identifier and a short version.
/// </summary>
public class BratazoVersion {
    public static string version = "uiv2-unity54_2017-01-30T12:01:47CET_Unity540f3_builder_build-host.example";
    public static string shortVersion = "2";
}
