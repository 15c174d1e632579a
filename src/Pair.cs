using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lightweight representation of two data elements that are tied together.
/// </summary>
[Serializable]
public class Pair<T1, T2> : IEquatable<Pair<T1, T2>>
{
    /// <summary>
    /// First element
    /// </summary>
    public T1 First;
    /// <summary>
    /// Second element
    /// </summary>
    public T2 Second;

    /// <summary>
    /// Constructor
    /// </summary>
    public Pair(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }

    /// <summary>
    /// Checks if two objects are same
    /// method overloading
    /// </summary>
    public bool Equals(Pair<T1, T2> other)
    {
        // The default equality comparers are used, so a null First or Second is compared safely.
        return other != null && EqualityComparer<T1>.Default.Equals(other.First, First) && EqualityComparer<T2>.Default.Equals(other.Second, Second);
    }

    /// <summary>
    /// Casts the objects as the appropriate types.
    /// </summary>
    public override bool Equals(object o)
    {
        return Equals(o as Pair<T1, T2>);
    }

    /// <summary>
    /// Gets the hash code for the given element
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // XOR gives the same hash when the two fields are swapped, and zero when both hash alike.
        return EqualityComparer<T1>.Default.GetHashCode(First) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
    }
}
