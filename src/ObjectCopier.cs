/*
 * Deep-copy helpers that round-trip objects through JSON. DeepCloneJson uses Unity's JsonUtility
 * and returns default for a null source. DeepCloneBinary uses Newtonsoft with [Serializable]
 * honoured and collections replaced rather than merged. CloneRecipe copies an AccessoryRecipe and
 * fills in its exclusions array.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public static class ObjectCopier
{
    // removal of the double lookups inside the accessory recipe loading
    public static AccessoryRecipe CloneRecipe(AccessoryRecipe src) 
    {
        AccessoryRecipe cloneRc = DeepCloneJson<AccessoryRecipe>(src);
        // When the source has exclusions but the copy's array is null, the array is built from the
        // source's exclusions at the same length. A copy that already has an array keeps it.
        if (src.m_exclusions != null && cloneRc.m_exclusionsArray == null)
        {
            cloneRc.m_exclusionsArray = new AccessoryExclusion[src.m_exclusions.Count];
            src.m_exclusions.CopyTo(cloneRc.m_exclusionsArray);
        }
        return cloneRc;
    }

    public static T DeepCloneBinary<T>(T obj)
    {
        var settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        var serialized = JsonConvert.SerializeObject(obj, settings);

        return JsonConvert.DeserializeObject<T>(serialized, settings);
    }

    public static T DeepCloneJson<T>(this T source)
    {
        if (ReferenceEquals(source, null))
        {
            return default(T);
        }

        // Only fields that Unity's serializer handles survive the round trip into the new object.
        var serialized = JsonUtility.ToJson(source);

        return JsonUtility.FromJson<T>(serialized);
    }
}
