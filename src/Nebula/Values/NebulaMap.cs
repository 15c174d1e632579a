/*
 * Wraps a native key-value map from nebulacore and mirrors the event wrapper, but calls the
 * nebula_map_* functions. The base constructor creates the handle, each Add overload writes one
 * typed value under a string key, and the status code goes through Utils.CheckRustResult to give a
 * bool. Maps can nest: passing a NebulaMap or NebulaArray to Add moves its handle out with Unwrap.
 * That leaves the child wrapper holding IntPtr.Zero, so its Dispose and finalizer skip the native
 * destroy.
 */
using System;
using Nebula.Internal;
using System.Runtime.InteropServices;

namespace Nebula.Values
{
    /// <summary>
    /// this class represents a map which can be used to wrap key-value pairs to be used in a Nebula context
    /// </summary>
    public sealed class NebulaMap: NebulaValue
    {
    /// <summary>
    /// The destroyer is stored only when nebula_map_new returns a non-zero handle, so a map that
    /// failed to create has IsValid false and nothing to release.
    /// </summary>
    public NebulaMap() : base(nebula_map_new, nebula_map_destroy) { }

    public bool Add(String key) 
    { 
        return Utils.CheckRustResult(nebula_map_write_nil(m_ObjectHandle, key)); 
    }

        public bool Add(String key, bool value) 
    { 
        return Utils.CheckRustResult(nebula_map_write_boolean(m_ObjectHandle, key, value)); 
    }

        public bool Add(String key, Int64 value) 
    { 
        return Utils.CheckRustResult(nebula_map_write_integer(m_ObjectHandle, key, value)); 
    }

        public bool Add(String key, Double value) 
    { 
        return Utils.CheckRustResult(nebula_map_write_float(m_ObjectHandle, key, value)); 
    }

        public bool Add(String key, String value) 
    {
        return Utils.CheckRustResult(nebula_map_write_string(m_ObjectHandle, key, value));
    }

        public bool Add(String key, byte[] value) 
    { 
        // Without this check, value.Length would throw a NullReferenceException; a null array is
        // logged instead and the call returns false.
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        return Utils.CheckRustResult(nebula_map_write_binary(m_ObjectHandle, key, value, value.Length)); 
    }

        public bool Add(String key, NebulaArray value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        return Utils.CheckRustResult(nebula_map_write_array(m_ObjectHandle, key, value.Unwrap()));
    }

        public bool Add(String key, NebulaMap value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        // If a map is added to itself, m_ObjectHandle is read first and Unwrap then clears it.
        // Both arguments then carry the same handle, and this wrapper ends up holding IntPtr.Zero.
        return Utils.CheckRustResult(nebula_map_write_map(m_ObjectHandle, key, value.Unwrap()));
    }

    [DllImport("nebulacore")]
    static private extern IntPtr nebula_map_new();

    [DllImport("nebulacore")]
    static private extern int nebula_map_destroy(IntPtr ptr);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_nil(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_boolean(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, bool value);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_integer(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, Int64 value);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_float(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, Double value);
  
    [DllImport("nebulacore")]
    static private extern int nebula_map_write_string(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, [MarshalAs(UnmanagedType.LPStr)] String value);

    /// <summary>
    /// The separate size argument carries value.Length from the caller, since the byte array
    /// reaches the native side only as a pointer to its first element.
    /// </summary>
    [DllImport("nebulacore")]
    static private extern int nebula_map_write_binary(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] value, int size);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_array(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, IntPtr value);

    [DllImport("nebulacore")]
    static private extern int nebula_map_write_map(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String key, IntPtr value);
    }
}
