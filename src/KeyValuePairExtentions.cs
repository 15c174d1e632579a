using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Set of convenience methods for handling the KeyValuePair class
/// </summary>
public static class KeyValuePairExtentions
{
    /// <summary>
    /// Gets the first convenient match, or default on fail.
    /// </summary>
    /// <typeparam name="T1">Type of the key</typeparam>
    /// <typeparam name="T2">Type of the value</typeparam>
    /// <param name="list">The subject list</param>
    /// <param name="key">Suffix to match</param>
    /// <returns></returns>
    public static T2 GetFirstOrDefault<T1, T2>(IList<T2> list, string key, StringComparison comparison = StringComparison.InvariantCulture) where T2 : IKeyValuePair<T1>
    {
        // Matching is by key suffix, and only the first match in list order wins.
        T2 entity = default(T2);
        T2 defaultVal = default(T2);

        foreach(T2 e in list)
        {
            string lsKey = e.GetKey();
            // A null or empty key is kept as a fallback; if there are several, the last one seen
            // wins.
            if(string.IsNullOrEmpty(lsKey))
            {
                //We also save off the null key as a fallback, hoping we find something better in the mean time.
                defaultVal= e;
            }
            else if(lsKey.EndsWith(key, comparison))
            {
                entity = e;
                break;
            }
        }

        // When there is no suffix match and no empty key, this returns default, which is null for
        // the record classes.
        return entity != null ? entity : defaultVal;
    }
}
