/*
 * Holds one character's customisation choices as item-id strings, one per body part, plus a list
 * of accessory ids, and converts them between forms. Comparison treats null and empty ids as the
 * same and treats accessories as an unordered set. The copy helpers overwrite a field only with a
 * non-empty source value. The couple struct packs two characters into one record: body fields from
 * the player, outfit fields from the female and makeup from the partner. Its Get methods unpack
 * that record into per-character data, using proIsMale to decide which side the body fields belong
 * to.
 */
using System.Collections.Generic;
using System.Text;
using Nebula;

[System.Serializable]
public struct CharacterData : IAnalyticsSerialisable
{
    public string hairId;
    public string hairClrId;
    public string headId;
    public string eyesId;
    public string eyesClrId;
    public string clothingId;
    public string shoesId;
    public string skinClrId;
    public string makeupId;
    public string amuletId;

    /// <summary>
    /// Null and empty lists are treated alike by the comparison and emptiness checks; entry order
    /// only matters for ToAnalyticsValue and GetIds.
    /// </summary>
    public List<string> accessoryIds;

    /// <summary>
    /// Null and empty count as the same absent id; otherwise string.Equals does an ordinal,
    /// case-sensitive match, e.g. (null, "") is true, ("a", null) is false and ("a", "A") is false.
    /// </summary>
    public static bool AreIdsEqual(string id1, string id2)
    {
        var id1Empty = string.IsNullOrEmpty(id1);
        var id2Empty = string.IsNullOrEmpty(id2);

        if (id1Empty)
        {
            return id2Empty;
        }
        else
        {
            return id2Empty ? false : id1.Equals(id2);
        }
    }

    /// <summary>
    /// Builds one readable line such as hairId='h1', hairClrId='c2', ..., accessoryIds='a + b'; a
    /// null id prints as empty quotes because StringBuilder.Append(null) adds nothing.
    /// </summary>
    public string GetIds()
    {
        var parts = new Dictionary<string, string>();
        parts.Add("hairId", hairId);
        parts.Add("hairClrId", hairClrId);
        parts.Add("headId", headId);
        parts.Add("eyesId", eyesId);
        parts.Add("eyesClrId", eyesClrId);
        parts.Add("clothingId", clothingId);
        parts.Add("shoesId", shoesId);
        parts.Add("skinClrId", skinClrId);
        parts.Add("makeupId", makeupId);
        parts.Add("amuletId", amuletId);

        // Accessories collapse into one value joined with " + ", so ["a","b"] becomes "a + b" and
        // a null list becomes an empty string.
        parts.Add("accessoryIds", accessoryIds != null ? string.Join(" + ", accessoryIds.ToArray()) : string.Empty);

        // Keys and Values of the same dictionary enumerate in matching order, so names[i] and
        // values[i] always form one key/value pair.
        var names = new string[parts.Count];
        parts.Keys.CopyTo(names, 0);

        var values = new string[parts.Count];
        parts.Values.CopyTo(values, 0);

        StringBuilder stringBuilder = new StringBuilder(512);
        // The first pair is written without a leading separator; the dictionary always holds 11
        // entries, so index 0 exists.
        stringBuilder.Append(names[0]);
        stringBuilder.Append("='");
        stringBuilder.Append(values[0]);
        stringBuilder.Append("'");

        for (int index = 1; index < parts.Count; ++index)
        {
            stringBuilder.Append(", ");
            stringBuilder.Append(names[index]);
            stringBuilder.Append("='");
            stringBuilder.Append(values[index]);
            stringBuilder.Append("'");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns a flat dictionary in which null ids are kept as null values and accessories are
    /// spread into numbered keys instead of a nested list.
    /// </summary>
    public object ToAnalyticsValue()
    {
        var data = new Dictionary<string, object>
        {
            {"hairId",     hairId},
            {"hairClrId",  hairClrId},
            {"headId",     headId},
            {"eyesId",     eyesId},
            {"eyesClrId",  eyesClrId},
            {"clothingId", clothingId},
            {"shoesId",    shoesId},
            {"skinClrId",  skinClrId},
            {"makeupId",   makeupId},
            {"amuletId",   amuletId}
        };

        if (accessoryIds != null)
        {
            for (int index = 0; index < accessoryIds.Count; ++index)
            {
                // Keys follow list position, so ["x","y"] yields accessoryId0="x" and
                // accessoryId1="y"; distinct indices mean Add never meets a duplicate key.
                data.Add("accessoryId" + index, accessoryIds[index]);
            }
        }

        return data;
    }

    /// <summary>
    /// Merges another character onto this one. A null or empty source id leaves the current id in
    /// place, so a partial CharacterData patches only the slots it sets. The accessory list is
    /// replaced whenever the source list exists, even if that list is empty, and a null source list
    /// leaves the current list untouched. Being a struct method, it changes only the instance it is
    /// called on.
    /// </summary>
    public void CopyNonNullValues(CharacterData data)
    {
        CopyIfNotNull(data.hairId, ref hairId);
        CopyIfNotNull(data.hairClrId, ref hairClrId);
        CopyIfNotNull(data.headId, ref headId);
        CopyIfNotNull(data.eyesId, ref eyesId);
        CopyIfNotNull(data.eyesClrId, ref eyesClrId);
        CopyIfNotNull(data.clothingId, ref clothingId);
        CopyIfNotNull(data.shoesId, ref shoesId);
        CopyIfNotNull(data.skinClrId, ref skinClrId);
        CopyIfNotNull(data.makeupId, ref makeupId);
        CopyIfNotNull(data.amuletId, ref amuletId);

        if (data.accessoryIds != null)
        {
            accessoryIds = new List<string>(data.accessoryIds.Count);
            for (int i = 0; i < data.accessoryIds.Count; i++)
            {
                // Starting from string.Empty makes a null or empty source entry land as an empty
                // string rather than null.
                var accessoryId = string.Empty;
                CopyIfNotNull(data.accessoryIds[i], ref accessoryId);
                accessoryIds.Add(accessoryId);
            }
        }
    }

    /// <summary>
    /// Unlike CopyNonNullValues, a null source list clears this list to null, so the accessories
    /// always mirror the source; entries go into a new list, with null entries turned into empty
    /// strings.
    /// </summary>
    public void CopyAccessoryValues(CharacterData data)
    {
        if (data.accessoryIds == null)
        {
            accessoryIds = null;
        }
        else
        {
            accessoryIds = new List<string>(data.accessoryIds.Count);
            for (int i = 0; i < data.accessoryIds.Count; i++)
            {
                var accessoryId = string.Empty;
                CopyIfNotNull(data.accessoryIds[i], ref accessoryId);
                accessoryIds.Add(accessoryId);
            }
        }
    }

    /// <summary>
    /// Returns true at the first slot that differs; ids are compared with AreIdsEqual and
    /// accessories as a set, so only content counts, not order.
    /// </summary>
    public bool IsNotEqualTo(CharacterData other)
    {
        if (!AreIdsEqual(hairId, other.hairId)) return true;
        if (!AreIdsEqual(hairClrId, other.hairClrId)) return true;
        if (!AreIdsEqual(headId, other.headId)) return true;
        if (!AreIdsEqual(eyesId, other.eyesId)) return true;
        if (!AreIdsEqual(eyesClrId, other.eyesClrId)) return true;
        if (!AreIdsEqual(clothingId, other.clothingId)) return true;
        if (!AreIdsEqual(shoesId, other.shoesId)) return true;
        if (!AreIdsEqual(skinClrId, other.skinClrId)) return true;
        if (!AreIdsEqual(makeupId, other.makeupId)) return true;
        if (!AreIdsEqual(amuletId, other.amuletId)) return true;
        if (!AreAccessoriesEqual(other.accessoryIds)) return true;

        return false;
    }

    /// <summary>
    /// Null and zero-length lists both count as empty and equal each other. Otherwise the lists are
    /// compared as sets, ignoring order and repeats: ["a","a","b"] equals ["b","a"].
    /// </summary>
    public bool AreAccessoriesEqual(List<string> otherAccessoryIds)
    {
        var thisAccessoriesEmpty = accessoryIds == null || accessoryIds.Count <= 0;
        var otherAccessoriesEmpty = otherAccessoryIds == null || otherAccessoryIds.Count <= 0;

        if (thisAccessoriesEmpty)
        {
            return otherAccessoriesEmpty;
        }
        else
        {
            return otherAccessoriesEmpty ? false : new HashSet<string>(accessoryIds).SetEquals(otherAccessoryIds);
        }
    }

    /// <summary>
    /// Overwrites target only when source has text; a null or empty source keeps target's current
    /// value.
    /// </summary>
    private void CopyIfNotNull(string source, ref string target)
    {
        target = string.IsNullOrEmpty(source) == false ? source : target;
    }

    /// <summary>
    /// Returns false for a null or empty id or a missing list; otherwise it is a List.Contains
    /// lookup with default string equality.
    /// </summary>
    public bool HasAccessory(string itemId)
    {
        if (string.IsNullOrEmpty(itemId)) return false;
        if (accessoryIds == null) return false;
        if (accessoryIds.Contains(itemId) == false) return false;
        return true;
    }

    public void RemoveAccessory(string itemId)
    {
        if (HasAccessory(itemId))
        {
            // List.Remove drops only the first matching entry, so an id listed twice remains once
            // after the call.
            accessoryIds.Remove(itemId);
        }
    }

    /// <summary>
    /// Maps a part to its single id field. Accessories have several ids and unknown parts have
    /// none, so both log an error and return null rather than throw.
    /// </summary>
    public string GetItemId(CharacterCustomisation.Part part)
    {
        switch (part)
        {
            case CharacterCustomisation.Part.Hair:
                return hairId;
            case CharacterCustomisation.Part.Head:
                return headId;
            case CharacterCustomisation.Part.Eyes:
                return eyesId;
            case CharacterCustomisation.Part.Clothing:
                return clothingId;
            case CharacterCustomisation.Part.Shoes:
                return shoesId;
            case CharacterCustomisation.Part.HairClr:
                return hairClrId;
            case CharacterCustomisation.Part.EyeClr:
                return eyesClrId;
            case CharacterCustomisation.Part.SkinClr:
                return skinClrId;
            case CharacterCustomisation.Part.Makeup:
                return makeupId;
            case CharacterCustomisation.Part.Amulet:
                return amuletId;
            case CharacterCustomisation.Part.Accessory:
                UnityEngine.Debug.LogErrorFormat($"{nameof(CharacterData)}.{nameof(GetItemId)} not supported for accessories"); ;
                return null;
            default:
                UnityEngine.Debug.LogErrorFormat($"{nameof(CharacterData)}.{nameof(GetItemId)} unsupported part='{part}'");
                return null;
        }
    }

    /// <summary>
    /// Accessory is handled here before GetItemId is reached, so asking about accessories logs
    /// nothing; a part that GetItemId rejects returns null and so reads as empty.
    /// </summary>
    public bool HasEmptyItemId(CharacterCustomisation.Part part)
    {
        if (part == CharacterCustomisation.Part.Accessory)
        {
            return accessoryIds == null || accessoryIds.Count == 0;
        }
        else
        {
            return string.IsNullOrEmpty(GetItemId(part));    
        }
    }

    /// <summary>
    /// An empty itemId never matches, and neither does an empty slot, so two empty values are not
    /// counted as a match.
    /// </summary>
    public bool HasItemId(CharacterCustomisation.Part part, string itemId)
    {
        if (string.IsNullOrEmpty(itemId)) return false;

        if (part == CharacterCustomisation.Part.Accessory)
        {
            return HasAccessory(itemId);
        }
        else
        {
            var itemIdOfPart = GetItemId(part);
            if (string.IsNullOrEmpty(itemIdOfPart)) return false;
            return itemIdOfPart == itemId;
        }
    }

    /// <summary>
    /// Searches every slot regardless of part and returns true if any single id or any accessory
    /// equals itemId. There is no empty check, so a null itemId matches any slot whose id is null.
    /// </summary>
    public bool HasItemId(string itemId)
    {
        if (itemId == headId ||
            itemId == makeupId ||
            itemId == hairId ||
            itemId == amuletId ||
            itemId == hairClrId ||
            itemId == shoesId ||
            itemId == eyesId ||
            itemId == eyesClrId ||
            itemId == clothingId ||
            itemId == skinClrId)
        {
            return true;
        }
        else if (accessoryIds != null)
        {
            for (int i = 0; i < accessoryIds.Count; i++)
            {
                if (itemId == accessoryIds[i])
                {
                    return true;
                }
            }

            return false;
        }
        else
        {
            return false;
        }
    }
}

// holder structs for Galvodor API
[System.Serializable]
public struct CoupleCharacterDataGalvodorApi
{
    /// <summary>
    /// Set to true by CharacterDataGalvodorApi; nothing in this struct reads it.
    /// </summary>
    public bool coupleFormat;
    /// <summary>
    /// Decides whose body fields (hair through makeup) the record holds: the female's when true,
    /// the male's when false. The other character's makeup goes to partnerMakeupId.
    /// </summary>
    public bool proIsMale;
    public string hairId;
    public string hairClrId;
    public string headId;
    public string eyesId;
    public string eyesClrId;
    public string skinClrId;
    public string makeupId;
    public string clothingId;
    public string shoesId;
    public string amuletId;
    public List<string> accessoryIds;
    public string partnerMakeupId;

    /// <summary>
    /// Fills the body fields only; the outfit fields and the partner makeup come from the other two
    /// setters.
    /// </summary>
    public void SetPlayerData(CharacterData data)
    {
        hairId = data.hairId;
        hairClrId = data.hairClrId;
        headId = data.headId;
        eyesId = data.eyesId;
        eyesClrId = data.eyesClrId;
        skinClrId = data.skinClrId;
        makeupId = data.makeupId;
    }

    /// <summary>
    /// Fills the outfit fields, which always belong to the female. accessoryIds is assigned by
    /// reference, so the record shares the list with the source data instead of copying it.
    /// </summary>
    public void SetFemaleData(CharacterData data)
    {
        clothingId = data.clothingId;
        shoesId = data.shoesId;
        amuletId = data.amuletId;
        accessoryIds = data.accessoryIds;
    }

    /// <summary>
    /// Only the partner's makeup is carried; none of the partner's other slots are part of the
    /// record.
    /// </summary>
    public void SetPartnerData(CharacterData data)
    {
        partnerMakeupId = data.makeupId;
    }

    void CopyIfNotNull(string source, ref string target)
    {
        target = string.IsNullOrEmpty(source) == false ? source : target;
    }

    /// <summary>
    /// Unpacks the record as a single character. Every non-empty field is copied onto data, and
    /// data keeps its existing values where the record is empty. A present accessory list is
    /// rebuilt, with null entries becoming empty strings.
    /// </summary>
    public void GetOldFormatData(ref CharacterData data)
    {
        CopyIfNotNull(hairId, ref data.hairId);
        CopyIfNotNull(hairClrId, ref data.hairClrId);
        CopyIfNotNull(headId, ref data.headId);
        CopyIfNotNull(eyesId, ref data.eyesId);
        CopyIfNotNull(eyesClrId, ref data.eyesClrId);
        CopyIfNotNull(clothingId, ref data.clothingId);
        CopyIfNotNull(shoesId, ref data.shoesId);
        CopyIfNotNull(skinClrId, ref data.skinClrId);
        CopyIfNotNull(makeupId, ref data.makeupId);
        CopyIfNotNull(amuletId, ref data.amuletId);

        if (accessoryIds != null)
        {
            data.accessoryIds = new List<string>(accessoryIds.Count);
            for (int i = 0; i < accessoryIds.Count; i++)
            {
                var accessoryId = string.Empty;
                CopyIfNotNull(accessoryIds[i], ref accessoryId);
                data.accessoryIds.Add(accessoryId);
            }
        }
    }

    /// <summary>
    /// Restores the female. When proIsMale is true the body fields are hers; otherwise she only
    /// gets partnerMakeupId as her makeup. The outfit fields always go to her, e.g. a record built
    /// with proIsMale true gives back both her own hair and her outfit.
    /// </summary>
    public void GetFemaleData(ref CharacterData data)
    {
        if (proIsMale)
        {
            CopyIfNotNull(hairId, ref data.hairId);
            CopyIfNotNull(hairClrId, ref data.hairClrId);
            CopyIfNotNull(headId, ref data.headId);
            CopyIfNotNull(eyesId, ref data.eyesId);
            CopyIfNotNull(eyesClrId, ref data.eyesClrId);
            CopyIfNotNull(skinClrId, ref data.skinClrId);
            CopyIfNotNull(makeupId, ref data.makeupId);
        }
        else
        {
            CopyIfNotNull(partnerMakeupId, ref data.makeupId);
        }

        CopyIfNotNull(clothingId, ref data.clothingId);
        CopyIfNotNull(shoesId, ref data.shoesId);
        CopyIfNotNull(amuletId, ref data.amuletId);

        if (accessoryIds != null)
        {
            data.accessoryIds = new List<string>(accessoryIds.Count);
            for (int i = 0; i < accessoryIds.Count; i++)
            {
                var accessoryId = string.Empty;
                CopyIfNotNull(accessoryIds[i], ref accessoryId);
                data.accessoryIds.Add(accessoryId);
            }
        }
    }

    /// <summary>
    /// Mirrors GetFemaleData for the male: he gets the body fields when proIsMale is false,
    /// otherwise only partnerMakeupId; no outfit fields are copied to him.
    /// </summary>
    public void GetMaleData(ref CharacterData data)
    {
        if (!proIsMale)
        {
            CopyIfNotNull(hairId, ref data.hairId);
            CopyIfNotNull(hairClrId, ref data.hairClrId);
            CopyIfNotNull(headId, ref data.headId);
            CopyIfNotNull(eyesId, ref data.eyesId);
            CopyIfNotNull(eyesClrId, ref data.eyesClrId);
            CopyIfNotNull(skinClrId, ref data.skinClrId);
            CopyIfNotNull(makeupId, ref data.makeupId);
        }
        else
        {
            CopyIfNotNull(partnerMakeupId, ref data.makeupId);
        }

        // Note: Male shouldn't have these to start with, female's shouldn't get touched
        data.amuletId = string.Empty;
        data.accessoryIds = null;
    }
}

/// <summary>
/// Wraps a couple record built from both characters. The body fields come from the female when
/// proIsMale is true and from the male otherwise; GetFemaleData and GetMaleData reverse this split.
/// </summary>
class CharacterDataGalvodorApi
{
    /// <summary>
    /// This is a struct field, not a property, so the mutating Set calls below change the stored
    /// value in place.
    /// </summary>
    public CoupleCharacterDataGalvodorApi character;

    public CharacterDataGalvodorApi(
        CharacterData femaleData, 
        CharacterData maleData,
        bool proIsMale)
    {
        character.proIsMale = proIsMale;
        character.coupleFormat = true;
        if (proIsMale)
        {
            character.SetPlayerData(femaleData);
            character.SetFemaleData(femaleData);
            character.SetPartnerData(maleData);
        }
        else
        {
            character.SetPlayerData(maleData);
            character.SetFemaleData(femaleData);
            // Here the female is the partner, so only her makeup is stored, next to the outfit
            // fields taken from her.
            character.SetPartnerData(femaleData);
        }
    }
}
