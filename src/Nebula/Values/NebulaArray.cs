/*
 * Wraps a native array created through the nebulacore library. The base constructor calls
 * nebula_array_new to get a handle, and each Add overload appends one element by passing that
 * handle to a matching typed native writer. The writer's int status is turned into a bool by
 * Utils.CheckRustResult. Nested arrays and maps are handed over through Unwrap, which clears their
 * own handle, so after a nested Add those wrappers report IsValid false and their Dispose destroys
 * nothing.
 */
using System;
using Nebula.Internal;
using System.Runtime.InteropServices;

namespace Nebula.Values
{
    /// <summary>
    /// this class represents an array which can be used to wrap arrays to be used in a Nebula context
    /// </summary>
    public sealed class NebulaArray: NebulaValue
    {
    /// <summary>
    /// If nebula_array_new returns IntPtr.Zero, the base logs an error and keeps no destroyer, and
    /// every later Add still passes that zero handle to the native writer.
    /// </summary>
    public NebulaArray() : base(nebula_array_new, nebula_array_destroy) { }

    public bool Add() 
    { 
        return Utils.CheckRustResult(nebula_array_write_nil(m_ObjectHandle)); 
    }

        public bool Add(bool value) 
    { 
        return Utils.CheckRustResult(nebula_array_write_boolean(m_ObjectHandle, value)); 
    }

        public bool Add(Int64 value) 
    { 
        return Utils.CheckRustResult(nebula_array_write_integer(m_ObjectHandle, value)); 
    }

        public bool Add(Double value) 
    { 
        return Utils.CheckRustResult(nebula_array_write_float(m_ObjectHandle, value)); 
    }

        public bool Add(String value) 
    {
        return Utils.CheckRustResult(nebula_array_write_string(m_ObjectHandle, value));
    }

        public bool Add(byte[] value) 
    { 
        // This check is needed because the next line reads value.Length, which would throw on
        // null; instead the native call is skipped and false is returned.
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        return Utils.CheckRustResult(nebula_array_write_binary(m_ObjectHandle, value, value.Length));
    }

        public bool Add(NebulaArray value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        // C# evaluates arguments left to right, so m_ObjectHandle is read before value.Unwrap()
        // clears the child's handle. The child's handle is cleared whatever the native result is,
        // so the child cannot be reused even if this returns false.
        return Utils.CheckRustResult(nebula_array_write_array(m_ObjectHandle, value.Unwrap()));
    }

        public bool Add(NebulaMap value) 
    { 
        if (value == null) { Utils.LogError("can\'t add a null-value"); return false; }
        return Utils.CheckRustResult(nebula_array_write_map(m_ObjectHandle, value.Unwrap()));
    }

    [DllImport("nebulacore")]
    static private extern IntPtr nebula_array_new();

    [DllImport("nebulacore")]
    static private extern int nebula_array_destroy(IntPtr ptr);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_nil(IntPtr ptr);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_boolean(IntPtr ptr, bool value);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_integer(IntPtr ptr, Int64 value);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_float(IntPtr ptr, Double value);
  
    [DllImport("nebulacore")]
    static private extern int nebula_array_write_string(IntPtr ptr, [MarshalAs(UnmanagedType.LPStr)] String value);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_binary(IntPtr ptr, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] value, int size);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_array(IntPtr ptr, IntPtr value);

    [DllImport("nebulacore")]
    static private extern int nebula_array_write_map(IntPtr ptr, IntPtr value);
    }
}
