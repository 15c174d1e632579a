using UnityEngine;
using System.Diagnostics;

/// <summary>
/// A static class for Debugging
/// </summary>
public static class XDebug
{
    /// <summary>
    /// Every stream starts enabled, so each tag passes the mask until EnabledStreams is assigned a
    /// narrower set.
    /// </summary>
    private static uint m_enabledStreams = GetLogSetting();

    /// <summary>
    /// Every overload passes its text here whether or not the stream mask let it reach the console.
    /// </summary>
    public static void writeLogFile(string msg)
    {
    }


    private static uint GetLogSetting()
    {
        uint enabledStreams = uint.MaxValue;

        return (enabledStreams);
    }

    /// <summary>
    /// Bit mask tested against the integer value of each LogTag; clearing a tag's bits silences
    /// console output for that tag only.
    /// </summary>
    public static uint EnabledStreams
    {
        get { return m_enabledStreams; }
        set { m_enabledStreams = value; }
    }

    /// <summary>
    /// For logging purposes.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void Log(LogTag type, object message)
    {
        // The Conditional attribute removes calls to this method entirely unless GALVODOR_CHEATS is
        // defined, so message arguments are not even evaluated in other builds.
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.Log (message);
        }

        // message.ToString() runs even when the stream is masked out, so a null message throws
        // here.
        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For logging purposes with an added colour for the Colour Console plugin.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogColour(LogTag type, object message, string colour)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            // Rich text colour markup wraps the whole message; colour must be a name or hex value
            // the console accepts.
            UnityEngine.Debug.LogFormat ("<color={0}>{1}</color>", colour, message);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For logging purposes with colour and custom log tag.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogColourTag(object message, string colour, string tag)
    {
    }

    /// <summary>
    /// For logging purposes with console colour support. Colour wraps entire message.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogColourFormat(LogTag type, string colour, string message, params object[] args)
    {
        // Formatting happens before the mask check so the file write gets the same text; a
        // mismatch between placeholders and args throws FormatException even for a disabled
        // stream.
        string formattedMsg = string.Format(message, args);

        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogFormat ("<color={0}>{1}</color>", colour, formattedMsg);
        }

        writeLogFile (formattedMsg);
    }

    /// <summary>
    /// For logging purposes.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void Log(LogTag type, object message, UnityEngine.Object context)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.Log (message, context);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For Formatted logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogFormat(LogTag type, string message, params object[] args)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogFormat (message, args);
        }

        // Formats a second time for the file text, so a bad format string throws here even when
        // the stream is masked out.
        writeLogFile (string.Format (message, args));
    }

    /// <summary>
    /// For logging warnings.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarning(LogTag type, object message)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogWarning (message);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For logging warnings.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarning(LogTag type, object message, UnityEngine.Object context)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogWarning (message, context);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For Formatted warning logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarningFormat(LogTag type, string message, params object[] args)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogWarningFormat (message, args);
        }

        writeLogFile (string.Format (message, args));
    }

    /// <summary>
    /// For logging errors.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogError(LogTag type, object message)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogError (message);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For logging errors.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogError(LogTag type, object message, UnityEngine.Object context)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogError (message, context);
        }

        writeLogFile (message.ToString ());
    }

    /// <summary>
    /// For Formatted error logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogErrorFormat(LogTag type, string message, params object[] args)
    {
        if ((m_enabledStreams & (int)type) != 0)
        {
            UnityEngine.Debug.LogErrorFormat (message, args);
        }

        writeLogFile (string.Format (message, args));
    }

    /// <summary>
    /// For logging purposes.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void Log(object message)
    {
    }

    /// <summary>
    /// For logging purposes with an added colour for the Colour Console plugin.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogColour(object message, string colour)
    {
    }

    /// <summary>
    /// For logging purposes.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void Log(object message, UnityEngine.Object context)
    {
    }

    /// <summary>
    /// For Formatted logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogFormat(object message, params object[] args)
    {
    }

    /// <summary>
    /// For logging warnings.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarning(object message)
    {
    }

    /// <summary>
    /// For logging warnings.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarning(object message, UnityEngine.Object context)
    {
    }

    /// <summary>
    /// For Formatted warning logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogWarningFormat(object message, params object[] args)
    {
    }

    /// <summary>
    /// For logging errors.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogError(object message)
    {
    }

    /// <summary>
    /// For logging errors.
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogError(object message, UnityEngine.Object context)
    {
    }

    /// <summary>
    /// For Formatted error logging
    /// </summary>
    [Conditional("GALVODOR_CHEATS")]
    public static void LogErrorFormat(object message, params object[] args)
    {
    }
}
