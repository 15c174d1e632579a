using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using BRIBERO;
using BRIBERO.XML;


/****************************************************
*  HeadData.cs
*  Description: Code for retrieving head recipe data from the scene head data collection
****************************************************/

// Head recipe for holding descriptors describing a head model
[System.Serializable()]
public class HeadRecipe : CustomDataBase
{
    [AssetString(typeof(GameObject))]
    public string m_mesh;
}




// Head data associated with a head recipe container
public class HeadData : SerializableContainer<HeadRecipeContainer>, HeadDataInterface
{
    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetHead(string id, out HeadRecipe data)
    {
        // Head shapes, skin colours and eye colours sit in three separate dictionaries, so the
        // same id can appear in each of them.
        return GetContainer().m_headRecipes.TryGetValue(id, out data);
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetSkinColor(string id, out SkinColorRecipe data)
    {
        return GetContainer().m_skinColors.TryGetValue(id, out data);
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetEyeColor(string id, out EyeColorRecipe data)
    {
        return GetContainer().m_eyeColors.TryGetValue(id, out data);
    }

    // Support auto-iteration through this collection
    public new IEnumerator<KeyValuePair<string, HeadRecipe>> GetEnumerator()
    {
        // Declared with new to hide the base enumerator; it lists only head recipes. Skin and eye
        // colours have their own enumerators.
        return GetContainer().m_headRecipes.GetEnumerator();
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string,SkinColorRecipe>> GetSkinEnumerator()
    {
        return GetContainer().m_skinColors.GetEnumerator();
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, EyeColorRecipe>> GetEyeEnumerator()
    {
        return GetContainer().m_eyeColors.GetEnumerator();
    }
}


/// <summary>
/// Serializable so Unity can store the three keyed tables together.
/// </summary>
[System.Serializable]
// Head recipe for holding scene descriptors
public class HeadRecipeContainer
{
    // All items in this collection
    public XDictionary<string, HeadRecipe> m_headRecipes;

    // All available skin colors
    public XDictionary<string, SkinColorRecipe> m_skinColors;

    // All available eye colors
    public XDictionary<string, EyeColorRecipe> m_eyeColors;
}


// A class to read head data directly from the inspector
[System.Serializable]
public class HeadDataOp : HeadDataInterface
{
    // Shortcut collection for inspector access
    public Item[] m_items;
    public SkinColor[] m_skinColorTable;
    public EyeColor[] m_eyeColorTable;

    // Import data from a different head data table
    public void Clone(HeadData data)
    {
        // Check parameter
        if (data != null && data.GetContainer() != null)
        {
            // Copy all data
            CopyHeadRecipes(data.GetContainer());
            // Skin and eye colour tables are rebuilt after the heads. Each copy overwrites its own
            // array only.
            CopySkinColor(data.GetContainer());
            CopyEyeColor(data.GetContainer());
        }
    }

    // Import data from a head recipe container
    private void CopyHeadRecipes(HeadRecipeContainer container)
    {
        // The write index stays inside m_items because the array is created with exactly
        // Keys.Count slots.
        int i = 0;
        var headItems = container.m_headRecipes;
        m_items = new Item[headItems.Keys.Count];
        foreach (var key in headItems.Keys)
        {
            Item data = new Item();
            data.m_id = key;
            // Stores DeepCloneJson's result, so the array entry is not the dictionary's own recipe
            // object.
            data.m_data = ObjectCopier.DeepCloneJson(headItems[key]);
            m_items[i++] = data;
        }
    }

    /// <summary>
    /// Rebuilds m_skinColorTable from the container in key order. Zero keys gives a zero-length
    /// array.
    /// </summary>
    private void CopySkinColor(HeadRecipeContainer container)
    {
        int i = 0;
        var skinItems = container.m_skinColors;
        m_skinColorTable = new SkinColor[skinItems.Keys.Count];
        foreach (var key in skinItems.Keys)
        {
            SkinColor data = new SkinColor();
            data.m_id = key;
            data.m_data = ObjectCopier.DeepCloneJson(skinItems[key]);
            m_skinColorTable[i++] = data;
        }
    }

    /// <summary>
    /// Rebuilds m_eyeColorTable from the container in key order, sized to the eye colour key count.
    /// </summary>
    private void CopyEyeColor(HeadRecipeContainer container)
    {
        int i = 0;
        var eyeItems = container.m_eyeColors;
        m_eyeColorTable = new EyeColor[eyeItems.Keys.Count];
        foreach (var key in eyeItems.Keys)
        {
            EyeColor data = new EyeColor();
            data.m_id = key;
            data.m_data = ObjectCopier.DeepCloneJson(eyeItems[key]);
            m_eyeColorTable[i++] = data;
        }
    }
    /// <summary>
    /// Searches the inspector array in order. A null array behaves as empty, and the first entry
    /// with a matching id is returned.
    /// </summary>
    public bool TryGetHead(string id, out HeadRecipe data)
    {
        int count = m_items == null ? 0 : m_items.Length;

        for (int i = 0; i < count; ++i)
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

    /// <summary>
    /// Same linear search over skin colours. A miss sets data to null and returns false.
    /// </summary>
    public bool TryGetSkinColor(string id, out SkinColorRecipe data)
    {
        int count = m_skinColorTable == null ? 0 : m_skinColorTable.Length;

        for (int i = 0; i < count; ++i)
        {
            if (m_skinColorTable[i].m_id == id)
            {
                data = m_skinColorTable[i].m_data;
                return true;
            }
        }

        data = null;
        return false;
    }

    // Determine whether this collection has a recipe with a specific Id
    public bool TryGetEyeColor(string id, out EyeColorRecipe data)
    {
        // A null eye colour table reads as zero entries, so the lookup fails without throwing.
        int count = m_eyeColorTable == null ? 0 : m_eyeColorTable.Length;

        for (int i = 0; i < count; ++i)
        {
            if (m_eyeColorTable[i].m_id == id)
            {
                data = m_eyeColorTable[i].m_data;
                return true;
            }
        }
        data = null;
        return false;
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, HeadRecipe>> GetEnumerator()
    {
        // Iteration is deferred. m_items is read when the caller first advances, not when this
        // method is called.
        for (int position = 0; position < m_items.Length; ++position)
        {
            yield return new KeyValuePair<string, HeadRecipe>(m_items[position].m_id, m_items[position].m_data);
        }
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, SkinColorRecipe>> GetSkinEnumerator()
    {
        // Yields skin colours in array order, which is the container's key order at the time of
        // the copy.
        for (int position = 0; position < m_skinColorTable.Length; ++position)
        {
            yield return new KeyValuePair<string, SkinColorRecipe>(m_skinColorTable[position].m_id, m_skinColorTable[position].m_data);
        }
    }

    // Support auto-iteration through this collection
    public IEnumerator<KeyValuePair<string, EyeColorRecipe>> GetEyeEnumerator()
    {
        // Yields eye colours lazily, in array order.
        for (int position = 0; position < m_eyeColorTable.Length; ++position)
        {
            yield return new KeyValuePair<string, EyeColorRecipe>(m_eyeColorTable[position].m_id, m_eyeColorTable[position].m_data);
        }
    }

    // Container for data entries
    [System.Serializable]
    public struct Item
    {
        /// <summary>
        /// Unlike the hair entries, these structs do not implement DictEntry and only hold id/data
        /// pairs.
        /// </summary>
        public string m_id;
        public HeadRecipe m_data;
    }

    [System.Serializable]
    public struct SkinColor
    {
        public string m_id;
        public SkinColorRecipe m_data;
    }

    [System.Serializable]
    public struct EyeColor
    {
        public string m_id;
        public EyeColorRecipe m_data;
    }
}
