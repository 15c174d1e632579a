public enum AkActionOnEventType
{
	AkActionOnEventType_Stop			= 0,	///< Stop
	AkActionOnEventType_Pause			= 1,	///< Pause
	AkActionOnEventType_Resume			= 2,	///< Resume
	AkActionOnEventType_Break			= 3,	///< Break
	AkActionOnEventType_ReleaseEnvelope	= 4		///< Release envelope
};

public enum AkAudioOutputType
{
	AkOutput_None				= 0x0,	///< No audio output (either Wwise Prefrences or in a game/Wwise definition)
	AkOutput_Dummy				= 0x1,	///< Undefined output (Output Device could not be found)
	AkOutput_Main				= 0x2,	///< Built-in main audio output (defined in Wwise Preferences)
	AkOutput_MergeToMain		= 0x3,	///< Built-in merge to main audio output (defined in Wwise Preferences)
	/// <summary>
	/// A count, not an output; Plugin continues at 5 after it.
	/// </summary>
	AkOutput_NumBuiltInOutputs	= 0x4,	///< The number of build in outputs
	AkOutput_Plugin				= 0x5	///< Custom audio output type (defined in Wwise in a game/Wwise definition)
};

public enum AkBankContent
{
	AkBankContent_StructureOnly	= 0,	///< Structure Only
	AkBankContent_All			= 1,	///< Header and media
};//AkBankContent

public enum AkBusType
{
	/// <summary>
	/// Numbering starts at 1, so default(AkBusType) is 0, which matches no named member.
	/// </summary>
	AkBusType_Master	= 1,///< Master bus
	AkBusType_Primary 	= 2	///< Primary node type
};//AkBusType

public enum AkChannelConfigType
{
    AK_ChannelConfigType_Anonymous = 0x00, ///< Anonymous channel configuration
    AK_ChannelConfigType_Standard  = 0x01, ///< Speaker-based channel configuration
    AK_ChannelConfigType_Ambisonic = 0x02, ///< Ambisonic channel configuration
}//AkChannelConfigType

public enum AkChannelOrdering
{
	ChannelOrdering_Standard	= 0,	///< Standard (e.g. WAVE/Vorbis/XMA/AAC channel order)
	ChannelOrdering_RunTime		= 1		///< As defined in Speaker Setup
};

public enum AkConnectionType
{
    ConnectionType_Direct			= 0,	///< The path from the output of a node to its direct parent. The source and the bus are in the same device.
    ConnectionType_GameDefSend		= 1,	///< The set path from the output of a node to a non-parent node. The Wwise Project defines a non-child node receiving the output of a node from the same device
    ConnectionType_UserDefSend		= 2,	///< The user-specified path from the output of a node to a non-child node. This node could be overriden by the user to handle multiple game objects (SoundEngine_SetGameObjectOutputBusVolume)
    ConnectionType_CrossDeviceSend	= 4		///< The source and the receiver node are on a different device (different hardware or system configuration). Volume and pitch cannot be applied to this path.
};//AkConnectionType

public enum AkCurveInterpolation
{
	AkCurveInterpolation_Log3		= 0,	///< Logarithmic 3dB
	AkCurveInterpolation_Sine		= 1,	///< Sinusoidal
	AkCurveInterpolation_Log1		= 2,	///< Logarithmic 1dB
	AkCurveInterpolation_InvSCurve	= 3,	///< Inversed S-Curve
	AkCurveInterpolation_Linear		= 4,	///< Linear
	AkCurveInterpolation_SCurve		= 5,	///< S-Curve
	AkCurveInterpolation_Exp1		= 6,	///< Exponential 1dB
	AkCurveInterpolation_SineRecip	= 7,	///< Sine Reciprocal
	AkCurveInterpolation_Exp3		= 8,	///< Exponential 3dB

	/// <summary>
	/// Shares 8 with Exp3, so a switch cannot list both as case labels, and ToString may give
	/// either name.
	/// </summary>
	AkCurveInterpolation_LastFadeCurve = 8,	///< Marks the end of fade curves. Parameter curves include these interpolation modes and more.

	AkCurveInterpolation_Constant	= 9		///< Constant
};//AkCurveInterpolation

/// <summary>
/// info is typed object, so readers must cast it; sender may be null.
/// </summary>
public struct AkEventCallbackMsg
{
	public AkCallbackType type;
	public UnityEngine.GameObject sender;
	public object info;
};

/// <summary>
/// Each location is a single bit from 0x01 to 0x40, so several can be OR-ed into one value.
/// </summary>
public enum AkGlobalCallbackLocation
{
	AkGlobalCallbackLocation_Register	               = 0x01,
	AkGlobalCallbackLocation_Begin	                   = 0x02,
	AkGlobalCallbackLocation_PreProcessMessageQueueForRender = 0x04,
	AkGlobalCallbackLocation_BeginRender               = 0x08,
	AkGlobalCallbackLocation_EndRender	               = 0x10,
	AkGlobalCallbackLocation_End	                   = 0x20,
	AkGlobalCallbackLocation_Term	                   = 0x40,
	/// <summary>
	/// This is a count of the seven locations above, not a bit; as a mask, 7 would read
	/// Register|Begin|PreProcessMessageQueueForRender.
	/// </summary>
	AkGlobalCallbackLocation_Num = 7
};//AkGlobalCallbackLocation

public enum AkGroupType
{
	AkGroupType_Switch                 = 0,
	AkGroupType_State                  = 1,
};//AkGroupType

public enum AkMemPoolAttributes
{
	// Allocation
	AkNoAlloc      = 0,				///< Not actually an option when setting pool attributes - This is the value returned when it is queried
	AkMalloc       = 1,				///< Memory will be allocated via malloc
	/// <summary>
	/// Mask for the allocation bit: attrs &amp; AkAllocMask gives AkMalloc (1) or AkNoAlloc (0).
	/// </summary>
	AkAllocMask    = AkMalloc,

	// Specific to fixed size block memmgr
	AkFixedSizeBlocksMode	= (1 << 3),
	/// <summary>
	/// Mask for block mode: attrs &amp; AkBlockMgmtMask is 8 when fixed-size blocks are set, else
	/// 0.
	/// </summary>
	AkBlockMgmtMask = AkFixedSizeBlocksMode
};//AkMemPoolAttributes

/// <summary>
/// Bit flags 1, 2, 4 and 16, with 8 unused; e.g. Peak|RMS = 5.
/// </summary>
public enum AkMeteringFlags
{
	AK_NoMetering = 0,	///< No Metering
	AK_EnableBusMeter_Peak = (1 << 0),	///< Enable bus metering peak rate (dBFS)
	AK_EnableBusMeter_TruePeak = (1 << 1),	///< Enable bus metering true peak according to the ITU-R BS.1770 recommendation (dBTP)
	AK_EnableBusMeter_RMS = (1 << 2),	///< Enable bus metering root mean square (dBFS)
	AK_EnableBusMeter_KPower = (1 << 4)	///< Enable bus metering K-Power (LUFS)
};

public enum AkNodeType
{
	AkNodeType_Default	= 0,	///< Sound, Layer, Random Container, Switch Container, Actor-mixer, Audio bus
	AkNodeType_Bus		= 1		///< Bus, Master Audio bus
};//AkNodeType

public enum AkPannerType
{
	Ak2D	= 0,	///< 2d panner (StereoDirections, Stereo Speaker Panner, or Vector Base Amplitude Panner (VBAP)).
	Ak3D	= 1		///< 3d panner (Panning Robustness or HRTF Spatialization according to the Panning Rule).
}

public enum AkPanningRule
{
	AkPanningRule_Speakers		= 0,
	AkPanningRule_Headphones	= 1
};//AkPanningRule

public enum AkPositionSourceType
{
	AkUserDef			= 0,	///< Position is a user defined position and can be manipulated by the user
	AkGameDef			= 1,	///< Position is a game defined position and set by the game
};//AkPositionSourceType

public enum AkUnsupportedCallbackType
{
	AK_SpeakerVolumeMatrix    = (1 << 4),	///< Notification when per-speaker gains are proposed per source per listener. See AK::SoundEngine::Query::GetSpeakerAngles
	AK_MusicSyncAll           = 0x07F00,   /// < All music sync callback flags
	/// <summary>
	/// Covers bits 0 to 19, so it includes SpeakerVolumeMatrix (0x10) and MusicSyncAll (0x7F00) but
	/// not Monitoring or Bank.
	/// </summary>
	AK_CallbackBits			  = 0x0fffff,  /// < All callback flags.
	AK_Monitoring             = (1<<29),	/// < Monitoring messages.
	AK_Bank                   = (1<<30),	/// < Bank load event.
	AK_AudioInterruption      = 0x22000000,/// < DEPRECATED: Wwise3.0: 0x22000000. OS-specific audio interruption.
};
