/*
 * Wraps a native event object from nebulacore whose properties are set by key. Construction goes
 * through the base with nebula_event_new and nebula_event_destroy. Every WriteProperty overload
 * forwards the handle, the key and one value to a typed native writer and returns
 * Utils.CheckRustResult of its status. Keys and string values are marshalled as ANSI
 * null-terminated strings. An array or map written as a property is detached from its wrapper by
 * Unwrap, so that wrapper becomes invalid and must not be reused or relied on for cleanup.
 */
using System;
using Nebula.Internal;
using System.Runtime.InteropServices;

namespace Nebula.Values
{
    /// <summary>
    /// this class represents an event whose properties can be written to be used in a Nebula context
    /// </summary>
    public sealed class NebulaEvent: NebulaValue
    {
    public NebulaEvent() : base(nebula_event_new, nebula_event_destroy) { }

    /// <summary>
    /// The one-argument form sends only the key to nebula_event_write_nil, so the property is
    /// written with a nil value.
    /// </summary>
    public bool WriteProperty(String key) 
    { 
        return Utils.CheckRustResult(nebula_event_write_nil(m_ObjectHandle, key)); 
    }

        public bool WriteProperty(String key, bool value) 
    { 
        return Utils.CheckRustResult(nebula_event_write_boolean(m_ObjectHandle, key, value)); 
    }

        public bool WriteProperty(String key, Int64 value) 
    { 
        return Utils.CheckRustResult(nebula_event_write_integer(m_ObjectHandle, key, value)); 
    }

        public bool WriteProperty(String key, Double value) 
    { 
        return Utils.CheckRustResult(nebula_event_write_float(m_ObjectHandle, key, value)); 
    }

        public bool WriteProperty(String key, String value) 
    {
        return Utils.CheckRustResult(nebula_event_write_string(m_ObjectHandle, key, value));
    }

        public bool WriteProperty(String key, byte[] value) 
    { 
        // A null array would make value.Length throw on the next line, so it is logged and
        // answered with false without reaching nebulacore.
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        // The byte count is passed separately as value.Length because the array is marshalled as a
        // bare pointer; an empty array sends size 0.
        return Utils.CheckRustResult(nebula_event_write_binary(m_ObjectHandle, key, value, value.Length));
    }

        public bool WriteProperty(String key, NebulaArray value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        // Unwrap zeroes value's handle before the native call runs, so value.IsValid is false
        // afterwards even if the write fails and CheckRustResult returns false.
        return Utils.CheckRustResult(nebula_event_write_array(m_ObjectHandle, key, value.Unwrap()));
    }

        public bool WriteProperty(String key, NebulaMap value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        return Utils.CheckRustResult(nebula_event_write_map(m_ObjectHandle, key, value.Unwrap()));
    }

    [DllImport("nebulacore")]
    static private extern IntPtr nebula_event_new();

    [DllImport("nebulacore")]
    static private extern int nebula_event_destroy(IntPtr ptr);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_nil(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_boolean(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, bool value);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_integer(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, Int64 value);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_float(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, Double value);
  
    [DllImport("nebulacore")]
    static private extern int nebula_event_write_string(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, [MarshalAs(UnmanagedType.LPStr)] String value);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_binary(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] value, int size);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_array(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, IntPtr value);

    [DllImport("nebulacore")]
    static private extern int nebula_event_write_map(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, IntPtr value);
    }
}
