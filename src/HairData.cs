using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using BRIBERO;
using BRIBERO.XML;


/****************************************************
*  HairData.cs
*  Description: Code for retrieving hair recipe data from the scene hair data collection
****************************************************/


// Hair recipe for holding scene descriptors
[System.Serializable()]
public class HairRecipe : CustomDataBase
{
    [AssetString(typeof(GameObject))]
    public string m_mesh;

    [AssetString(typeof(Material))]
    public string m_material;
    public bool m_isPonytail = false;
}




/// <summary>
/// Runtime hair table whose lookups go straight to the container's two dictionaries: one for
/// styles, one for colours.
/// </summary>
public class HairData : SerializableContainer<HairRecipeContainer>, HairDataInterface
{
    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetHair(string id, out HairRecipe data)
    {
        return GetContainer().m_hairRecipes.TryGetValue(id, out data);
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetHairColour(string id, out HairColorRecipe data)
    {
        // Hair colours live in their own dictionary, so a style and a colour may share an id
        // without clashing.
        return GetContainer().m_hairColours.TryGetValue(id, out data);
    }

    // Support auto-iteration through this collection
    public new IEnumerator<KeyValuePair<string, HairRecipe>> GetEnumerator()
    {
        // Hides the base enumerator with new, so only hair styles are listed here; colours come
        // from GetColourEnumerator.
        return GetContainer().m_hairRecipes.GetEnumerator();
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, HairColorRecipe>> GetColourEnumerator()
    {
        return GetContainer().m_hairColours.GetEnumerator();
    }
}


[System.Serializable]
// Hair recipe for holding scene descriptors
public class HairRecipeContainer
{
    // All items in this collection
    public XDictionary<string, HairRecipe> m_hairRecipes;
    /// <summary>
    /// Hair colours keyed by id, kept apart from the style recipes.
    /// </summary>
    public XDictionary<string, HairColorRecipe> m_hairColours;
}


// A class to read hair data directly from the inspector
[System.Serializable]
public class HairDataOp : HairDataInterface
{
    // Shortcut collection for inspector access
    public Item[] m_items;
    /// <summary>
    /// Flat arrays mirror the container's dictionaries as id/data pairs that the inspector can show
    /// and edit.
    /// </summary>
    public HairColor[] m_hairColors;

    // Import data from a different hair data table
    public void Clone(HairData data)
    {
        // Check parameter
        if (data != null && data.GetContainer() != null)
        {
            // Copy all data
            CloneRecipes(data.GetContainer());
            // Styles and colours are copied separately. Each call replaces its whole array, so
            // entries from an earlier Clone never remain.
            CloneHairColors(data.GetContainer());
        }
    }

    // Import data from a hair recipe container
    public void CloneRecipes(HairRecipeContainer container)
    {
        // Write index into m_items. It runs from 0 up to Keys.Count - 1 because the array is sized
        // to the key count first.
        int i = 0;
        var hairItems = container.m_hairRecipes;
        m_items = new Item[hairItems.Keys.Count];
        foreach (var key in hairItems.Keys)
        {
            Item data = new Item();
            data.m_id = key;
            // Each entry stores the result of DeepCloneJson, not the dictionary's own recipe
            // object.
            data.m_data = ObjectCopier.DeepCloneJson(hairItems[key]);
            // Slots are filled in the dictionary's key order. With 3 keys the array gets indices
            // 0, 1 and 2.
            m_items[i++] = data;
        }
    }

    public void CloneHairColors(HairRecipeContainer container)
    {
        int i = 0;
        var colorItems = container.m_hairColours;
        // Sized to the colour key count, so an empty dictionary gives an empty array rather than
        // null.
        m_hairColors = new HairColor[colorItems.Keys.Count];
        foreach (var key in colorItems.Keys)
        {
            HairColor data = new HairColor();
            data.m_id = key;
            data.m_data = ObjectCopier.DeepCloneJson(colorItems[key]);
            m_hairColors[i++] = data;
        }
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetHair(string id, out HairRecipe data)
    {
        // A null array counts as empty, so lookup before any Clone returns false instead of
        // throwing.
        int count = m_items == null ? 0 : m_items.Length;

        for (int i = 0; i < count; ++i)
        {
            // Linear search with string ==. If two entries share an id, the first one wins.
            if (m_items[i].m_id == id)
            {
                data = m_items[i].m_data;
                return true;
            }
        }

        // The out parameter must be set on every path, so a miss returns null.
        data = null;
        return false;
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetHairColour(string id, out HairColorRecipe data)
    {
        // A null colour table is treated as having no entries.
        int count = m_hairColors == null ? 0 : m_hairColors.Length;

        for (int i = 0; i < count; ++i)
        {
            if (m_hairColors[i].m_id == id)
            {
                data = m_hairColors[i].m_data;
                return true;
            }
        }
        data = null;
        return false;
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, HairRecipe>> GetEnumerator()
    {
        // The yield body runs lazily, on the first MoveNext, so it reads m_items as it is at that
        // moment, not when this method was called.
        for (int position = 0; position < m_items.Length; ++position)
        {
            yield return new KeyValuePair<string, HairRecipe>(m_items[position].m_id, m_items[position].m_data);
        }
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, HairColorRecipe>> GetColourEnumerator()
    {
        // Like GetEnumerator, this reads m_hairColors only once iteration actually starts.
        for (int position = 0; position < m_hairColors.Length; ++position)
        {
            yield return new KeyValuePair<string, HairColorRecipe>(m_hairColors[position].m_id, m_hairColors[position].m_data);
        }
    }


    // Container for data entries
    [System.Serializable]
    public struct Item : DictEntry
    {
        public string m_id;
        public HairRecipe m_data;

        /// <summary>
        /// Key and Data expose the entry through DictEntry, keyed by the same id the lookups
        /// compare.
        /// </summary>
        public string Key()
        {
            return m_id;
        }

        public object Data()
        {
            return m_data;
        }
    }


    /// <summary>
    /// Colour counterpart to Item, exposed through the same DictEntry contract.
    /// </summary>
    [System.Serializable]
    public struct HairColor : DictEntry
    {
        public string m_id;
        public HairColorRecipe m_data;

        public string Key()
        {
            return m_id;
        }

        public object Data()
        {
            return m_data;
        }
    }
}
