using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
///     Options that are mainly used in development to help debug situations in the game.
///     <para>1. Toggle certain debug code paths in the main game flow</para>
///     <para>2. Unlock core game of Dress To Impress content in form of showing locked items in the GUI and such.</para>
///     
/// </summary>
public class DevOptions : BRIBERO.Singleton<DevOptions>
{
    /// <summary>
    /// Always returns false, so the Is/Should helpers below report every option as off whatever
    /// m_boolOptions holds.
    /// </summary>
    public static bool IsDevOptionEnabled( DevBoolOption option )
    {
        return false;
    }

    // Use this like DevOptions.IsMemoryLeakDebuggingEnabled();.
    public static bool IsMemoryLeakDebuggingEnabled()
    {
        return IsDevOptionEnabled( DevBoolOption.MemoryLeakDebugging );
    }

    public static bool ShouldPurchasesAlwaysFail()
    {
        return IsDevOptionEnabled( DevBoolOption.PurchasesAlwaysFail );
    }

    public static bool ShouldPurchasesNotHaveEnoughCurrency()
    {
        return IsDevOptionEnabled( DevBoolOption.PurchasesNotHaveEnoughCurrency );
    }

    public static bool ShouldPurchasesAlwaysConfirm()
    {
        return IsDevOptionEnabled( DevBoolOption.PurchasesAlwaysConfirm );
    }
    
    public delegate void DevEventHandler<T>( object sender, DevEventPayload<T> eventArgs );
    
    public class DevEventPayload<T> : EventArgs
    {
        // Identifier that was used to subscribe, used to distinguish between unnamed slider values.
        public int m_identifier;
        
        // Whether this event is set(true) or get(false).
        // Handler should act upon this appropriately.
        public bool m_write;
        
        // Value to set or value to get.
        public T m_value;
    }
    
    public class DevTypeOption<T>
    {
        // Range of values for a slider.
        public T m_min;
        public T m_max;
        
        // Event that handles this option.
        public DevEventHandler<T> m_handlers;
    }
    
    public class DevTypeOptions<T>
    {
        // Dictionary between identifier(object) and option range and delegates for that option.
        private Dictionary<object, DevTypeOption<T>> m_eventTable = new Dictionary<object, DevTypeOption<T>>();

        // String flavor for simple options that mainly just use strings.
        public void AddAndSubscribeToOption( string identifier, T minValue, T maxValue, DevEventHandler<T> handlingFunction )
        {
            // String identifiers are reduced to their hash, so two names with equal hashes share
            // one table entry.
            int hash = identifier.GetHashCode();
            AddAndSubscribeToOption( hash, minValue, maxValue, handlingFunction );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public void AddAndSubscribeToOption( int identifier, T minValue, T maxValue, DevEventHandler<T> handlingFunction )
        {
            // Adding first is required, because SubscribeToOption indexes the table directly and
            // throws KeyNotFoundException for an unknown identifier.
            AddOption( identifier, minValue, maxValue );
            SubscribeToOption( identifier, handlingFunction );
        }
        
        // String flavor for simple options that mainly just use strings.
        public void AddOption( string identifier, T minValue, T maxValue )
        {
            int hash = identifier.GetHashCode();
            AddOption( hash, minValue, maxValue );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public void AddOption( int identifier, T minValue, T maxValue )
        {
            // Adding an identifier a second time keeps the first min and max, and the new range is
            // ignored.
            if( !m_eventTable.ContainsKey( identifier ) )
            {
                DevTypeOption<T> typeOption = new DevTypeOption<T>();
                typeOption.m_min = minValue;
                typeOption.m_max = maxValue;
                typeOption.m_handlers = null;
                m_eventTable.Add( identifier, typeOption );
            }
        }
        
        // String flavor for simple options that mainly just use strings.
        public void SubscribeToOption( string identifier, DevEventHandler<T> handlingFunction )
        {
            int hash = identifier.GetHashCode();
            SubscribeToOption( hash, handlingFunction );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public void SubscribeToOption( int identifier, DevEventHandler<T> handlingFunction )
        {
            // No existence check here, so subscribing before AddOption throws.
            m_eventTable[identifier].m_handlers += handlingFunction;
        }
        
        // String flavor for simple options that mainly just use strings.
        public void UnsubscribeFromOption( string identifier, DevEventHandler<T> handlingFunction )
        {
            int hash = identifier.GetHashCode();
            UnsubscribeFromOption( hash, handlingFunction );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public void UnsubscribeFromOption( int identifier, DevEventHandler<T> handlingFunction )
        {
            // Like subscribing, this throws if the identifier was never added.
            m_eventTable[identifier].m_handlers -= handlingFunction;
        }
        
        // String flavor for simple options that mainly just use strings.
        public T GetOptionValue( string identifier )
        {
            int hash = identifier.GetHashCode();
            return GetOptionValue( hash );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public T GetOptionValue( int identifier )
        {
            if( !m_eventTable.ContainsKey( identifier ) )
                return default(T);

            // check if there's even a handlingFunction?
            if( m_eventTable[identifier].m_handlers != null )
            {
                // The handler gets a read payload seeded with m_min and is expected to overwrite
                // m_value; if it leaves it alone, the caller gets m_min.
                DevEventPayload<T> payload = new DevEventPayload<T>();
                payload.m_identifier = identifier;
                payload.m_write = false;
                payload.m_value = m_eventTable[identifier].m_min;

                // With several handlers in the delegate, each one sees the same payload, so the
                // last writer's value wins.
                m_eventTable[identifier].m_handlers( this, payload );               
                return payload.m_value;
            }
            else
                return m_eventTable[identifier].m_min;
        }

        // String flavor for simple options that mainly just use strings.
        public void SetOptionValue( string identifier, T value )
        {
            int hash = identifier.GetHashCode();
            SetOptionValue( hash, value );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public void SetOptionValue( int identifier, T value )
        {
            // don't set it, it doesn't exist...so can't set it.
            if( !m_eventTable.ContainsKey( identifier ) )
                return;

            // With no subscriber the write is dropped, and a later read falls back to m_min.
            if( m_eventTable[identifier].m_handlers != null )
            {
                DevEventPayload<T> payload = new DevEventPayload<T>();
                payload.m_identifier = identifier;
                payload.m_write = true;
                payload.m_value = value;

                m_eventTable[identifier].m_handlers( this, payload );
            }
        }
        
        // String flavor for simple options that mainly just use strings.
        public DevTypeOption<T> GetOptionData( string identifier )
        {
            int hash = identifier.GetHashCode();
            return GetOptionData( hash );
        }
        
        // Int flavor for advanced cases where you need to reduce string comparisons and create better types w/ int values.
        // As in back to an enum and int base.
        public DevTypeOption<T> GetOptionData( int identifier )
        {
            // Returns null rather than throwing for an unknown identifier, unlike the get and
            // subscribe paths.
            if( !m_eventTable.ContainsKey( identifier ) )
                return null;
            else
                return m_eventTable[identifier];
        }
    };
    
    public enum DevBoolOption
    {
        /// <summary>
        /// Values index m_boolOptions, so the order is part of the layout and Noof must stay last
        /// as the count.
        /// </summary>
        SkipCoreLoop = 0,
        MuteSound,
        MuteVO,
        ForceDance,
        BoardEdit,
        DressRehearsalAvailable,

        // 6
        DebugOption7,
        DebugOption8,
        BypassEnergy,
        AllowAllDresses,

        // only certain builds can get showEvent
        AllowShowEvent,

        InfiniteMatch3,

        ForceJudgeOnes,
        ForceJudgeTens,
        UnlockAllStepTileObjectives,

        // 15
        DailyChallengesDontTakeRewards,
        DailyChallengesSpoofNoneCompleted,
        DailyChallengesSpoofAllCompleted,
        DailyChallengesSpoofRewardsTaken,
        DailyChallengesAutoDump,

        // 20
        NotificationManagerDisableOnFocusHandler,
        NotificationManagerForceShortDelay,

        // 22
        AutoGarbageCollect,

        // 23
        DisableWardrobePopulating,

        // 24
        MemoryLeakDebugging,

        // 25
        ForceDilemma,
        PurchasesAlwaysFail, //26
        PurchasesNotHaveEnoughCurrency,
        PurchasesAlwaysConfirm,

        //SOCIAL
        BypassAdvertLimits,
        AdsAlwaysReady,
        ForceAdsToCancel,
        AntiAliasPresentation,
        FakeGachaToCurrent,
        NetworkDelay,
        UseFakeLeaderboard,

        //GDPR
        FakeGPDRWebDelete,

        // 37
        Noof
    }

    /// <summary>
    /// Sized in Awake to Noof entries, so reading or writing before Awake throws on a null array.
    /// </summary>
    public bool[] m_boolOptions;
    public bool AdvanceDayUsed { get; set; }

    public DevTypeOptions<float> m_floatOptions = new DevTypeOptions<float>();
    public DevTypeOptions<int> m_intOptions = new DevTypeOptions<int>();
    public DevTypeOptions<long> m_longOptions = new DevTypeOptions<long>();

    void Awake()
    {
        // One slot per enum value, all false at start, and nothing here persists them between
        // runs.
        m_boolOptions = new bool[(int)DevBoolOption.Noof];
    }

    public bool GetBoolOption(DevBoolOption which)
    {
        // The int cast is the array index, so Noof itself or any out-of-range cast value throws
        // IndexOutOfRangeException.
        return m_boolOptions[(int)which];
    }

    public void SetBoolOption(DevBoolOption which, bool value)
    {
        m_boolOptions[(int)which] = value;
    }

    public void ToggleBoolOption(DevBoolOption which)
    {
        m_boolOptions[(int)which] = !m_boolOptions[(int)which];
    }
}
