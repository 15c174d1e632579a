/*
 * Lists or counts the values declared by the enum type given as T.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public static class EnumUtil 
{
    public static IEnumerable<T> GetValues<T>()
    {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    public static int Count<T>()
    {
        return Enum.GetValues(typeof(T)).Length;
    }
}
