using System;

/// <summary>
/// Declared outside any namespace so every script sees the extension without a using line.
/// </summary>
public static class BRIBERODateTimeExtentions
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC, as BRIBERO.Utilities.ToUnixTimestamp.
    /// </summary>
    public static int GetUnixTimestamp(this DateTime dateTime)
    {
        return BRIBERO.Utilities.ToUnixTimestamp(dateTime);
    }
}
