/*
 * Defines accessory recipes and two ways to look them up behind AccessoryDataInterface.
 * AccessoryData answers joint and recipe queries straight from the dictionaries of the
 * AccessoryRecipeContainer it holds. AccessoryDataOp instead copies that container into plain
 * arrays through Clone and then searches those arrays one entry at a time. A recipe names its mesh
 * and materials by asset string, carries a placement and may list exclusions that IsExcluded
 * matches by string. AccessoryIdHolder is a component that tags a scene object with a placement
 * and an id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

/// <summary>
/// Marks a string field as naming an asset of the given Unity type, and keeps that type for code
/// that reads the attribute.
/// </summary>
public class AssetStringAttribute : Attribute
{
    public AssetStringAttribute(Type type) { Type = type; }
    public Type Type { get; private set; }
}

[Serializable]
public class AccessoryExclusion
{
    public AccessoryExclusion() { }
    public AccessoryExclusion(string exclusion) { m_exclusion = exclusion; }

    [AssetString(typeof(GameObject))]
    public string m_exclusion;
    /// <summary>
    /// Equality and hashing both use only m_exclusion, so two exclusions with the same string match
    /// in the HashSet and in the array search of IsExcluded.
    /// </summary>
    public override int GetHashCode()
    {
        return m_exclusion.GetHashCode();
    }

    public override bool Equals(object obj)
    { 
        return obj is AccessoryExclusion && this.m_exclusion.Equals((obj as AccessoryExclusion).m_exclusion);
    }
}
[Serializable]
public class AccessoryRecipe : CustomDataBase
{
    public AccessoryRecipe() { }
    [AssetString(typeof(GameObject))]
    public string m_mesh;
    [AssetString(typeof(Material))]
    public string m_material;
    [AssetString(typeof(Material))]
    public string m_material2;
    public AccessoryPlacement m_placement;
    public HashSet<AccessoryExclusion> m_exclusions;
    public AccessoryExclusion[] m_exclusionsArray;

    /// <summary>
    /// Wraps assetDef in an AccessoryExclusion so that Contains compares it by string. When
    /// m_exclusionsArray is set the HashSet is never consulted, and with neither set the result is
    /// false.
    /// </summary>
    public bool IsExcluded(string assetDef)
    {
        if(m_exclusionsArray != null)
        {
            return m_exclusionsArray.Contains(new AccessoryExclusion(assetDef));
        }
        else if(m_exclusions != null)
        {
            return m_exclusions.Contains(new AccessoryExclusion(assetDef));
        }
        return false;
    }
}

[Serializable]
public class AccessoryRecipeContainer
{
    public AccessoryRecipeContainer() { }
    public XDictionary<AccessoryPlacement, string> m_jointLookUpTable;
    public XDictionary<string, AccessoryRecipe> m_accessoryRecipes;
}


[Serializable]
public class AccessoryDataOp : AccessoryDataInterface
{
    [Serializable]
    public struct Item : DictEntry
    {
        public string m_id;
        public AccessoryRecipe m_data;

        public string Key()
        {
            return m_id;
        }

        public object Data()
        {
            return m_data;
        }
    }

    [Serializable]
    public struct Joint
    {
        public AccessoryPlacement m_id;
        public string m_data;
    }

    public Joint[] m_jointLookUpTable;
    public Item[] m_items;
    public AccessoryDataOp() { }

    /// <summary>
    /// Does nothing if data or its container is null, which leaves any earlier arrays in place.
    /// Otherwise both arrays are rebuilt in the container's key order.
    /// </summary>
    public void Clone(AccessoryData data)
    {
        if (data != null && data.GetContainer() != null)
        {
            CopyAccessoryJoints(data.GetContainer());
            CopyAccessoryRecipes(data.GetContainer());
        }
    }

    private void CopyAccessoryJoints(AccessoryRecipeContainer container)
    {
        int index = 0;
        var joints = container.m_jointLookUpTable;
        m_jointLookUpTable = new Joint[joints.Keys.Count];

        foreach (var joint in joints.Keys)
        {
            var item = new Joint();
            item.m_id = joint;
            item.m_data = joints[joint];
            m_jointLookUpTable[index++] = item;
        }
    }

    private void CopyAccessoryRecipes(AccessoryRecipeContainer container)
    {
        int index = 0;

        var recipes = container.m_accessoryRecipes;
        m_items = new Item[recipes.Keys.Count];

        foreach (var recipe in recipes.Keys)
        {
            var item = new Item();
            item.m_id = recipe;
            item.m_data = ObjectCopier.CloneRecipe(recipes[recipe]);
            m_items[index++] = item;
        }
    }

    /// <summary>
    /// Scans the array in order. A null table gives false with a null name, and if a placement
    /// appears twice the first entry wins.
    /// </summary>
    public bool TryGetJoint(AccessoryPlacement placement, out string jointName)
    {
        int length = m_jointLookUpTable == null ? 0 : m_jointLookUpTable.Length;
        for(int i = 0; i < length; i++)
        {
            if(m_jointLookUpTable[i].m_id == placement)
            {
                jointName = m_jointLookUpTable[i].m_data;
                return true;
            }
        }
        jointName = null;
        return false;
    }

    /// <summary>
    /// Ids compare with string ==, so the match is by value and case-sensitive. Null and duplicate
    /// ids behave as in TryGetJoint.
    /// </summary>
    public bool TryGetAccessory(string id, out AccessoryRecipe data)
    {
        int length = m_items == null ? 0 : m_items.Length;
        for (int i = 0; i < length; i++)
        {
            if (m_items[i].m_id == id)
            {
                data = m_items[i].m_data;
                return true;
            }
        }
        data = null;
        return false;
    }

    public bool HasJoints()
    {
        return m_jointLookUpTable != null && m_jointLookUpTable.Length > 0;
    }

    public IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator()
    {
        for (int position = 0; position < m_items.Length; position++)
            yield return new KeyValuePair<string, AccessoryRecipe>(m_items[position].m_id, m_items[position].m_data);
    }
}
/// <summary>
/// Answers every query from the container returned by GetContainer, so results follow its
/// XDictionaries directly rather than a copied array.
/// </summary>
public class AccessoryData : SerializableContainer<AccessoryRecipeContainer>, AccessoryDataInterface
{
    public bool TryGetJoint(AccessoryPlacement placement, out string jointName)
    {
        return GetContainer().m_jointLookUpTable.TryGetValue(placement, out jointName);
    }

    public bool TryGetAccessory(string id, out AccessoryRecipe data)
    {
        return GetContainer().m_accessoryRecipes.TryGetValue(id, out data);
    }

    public bool HasJoints()
    {
        // Both a null table and an empty table give false.
        return GetContainer().m_jointLookUpTable != null && GetContainer().m_jointLookUpTable.Count > 0;
    }

    public IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator()
    {
        return GetContainer().m_accessoryRecipes.GetEnumerator();
    }
}
/// <summary>
/// Component that labels a GameObject with an accessory placement and a recipe id.
/// </summary>
public class AccessoryIdHolder : MonoBehaviour
{
    public AccessoryPlacement m_placement;
    public string m_id;
}
