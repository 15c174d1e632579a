using System;
using System.Collections.Generic;
using UnityEngine;

#region Server Serialized Classes
/// <summary>
/// Quality level conditions for a single QualityLevel
/// </summary>
[Serializable]
public class QualityLevelConditions
{
    public string m_qualityLevelName;
    public int m_minCpuMhz;
    public int m_minCpuCores;
    public int m_minRam;
}

/// <summary>
/// Quality levels are the main class for overriding between levels or
/// specific values like DPI and lighting
/// </summary>
[Serializable]
public class QualityLevel
{
    public string m_name;
    public string m_qualityLevelOverride;
    public QualitySetting m_qualitySetting = new QualitySetting();
    public ResolutionScaleSetting m_resolutionScale = new ResolutionScaleSetting();
    public MaxDPISetting m_maxDPI = new MaxDPISetting();
    public LightingLimitSetting m_maxLighting = new LightingLimitSetting();
}

/// <summary>
/// Base class for all levels but also can be used on its own to check
/// if any settings are overrided
/// </summary>
[Serializable]
public class QualityOptionBase
{
    [HideInInspector]
    public bool m_override;
}

/// <summary>
/// This is a specific value override for quality level specific
/// settings
/// </summary>
[Serializable]
public class QualitySetting : QualityOptionBase
{
    [HideName, QualitySettings]
    public string m_setting;
}

/// <summary>
/// This is a specific value override for DPI specific
/// settings
/// </summary>
[Serializable]
public class MaxDPISetting : QualityOptionBase
{
    [HideName]
    public float m_maxDPI;
}

/// <summary>
/// This is a specific value override for resolution scaling specific
/// settings
/// </summary>
[Serializable]
public class ResolutionScaleSetting : QualityOptionBase
{
    [FullInspector.InspectorRange(0.0f, 1.0f), HideName]
    public float m_scale;
}

/// <summary>
/// This is a specific value override for max lighting limit specific
/// settings
/// </summary>
[Serializable]
public class LightingLimitSetting : QualityOptionBase
{
    /// <summary>
    /// Defaults to Shadows, so a lighting limit applies only when m_override is set.
    /// </summary>
    public LightingRig.LightingLevel m_maxLighting = LightingRig.LightingLevel.Shadows;
}

/// <summary>
/// The main container containing all of the data received from the server
/// about Quality Level settings for each different platform
/// </summary>
[Serializable]
public class QualityLevelContainer
{
    /// <summary>
    /// Used when no condition in m_autoQualityConditions matches the device.
    /// </summary>
    public string m_fallbackQuality = "lowest";
    public List<QualityLevel> m_qualityLevels = new List<QualityLevel>();
    public List<QualityLevelConditions> m_autoQualityConditions = new List<QualityLevelConditions>();
}

/// <summary>
/// Used to communicate info back to the server on how a device is performing
/// </summary>
[Serializable]
public class QualityReport
{
    public string deviceModel;
    /// <summary>
    /// The lowercase field names are the serialized keys, so renaming them changes the data the
    /// server receives.
    /// </summary>
    public int qualityLevel;
    public int clothQuality;
    public int reportCount;
    public int targetFramerate;
}

/// <summary>
/// Primary class for communicating device information back to the server
/// </summary>
[Serializable]
public class DeviceInfo
{
    public bool success;
    public QualityReport info;
}
#endregion
