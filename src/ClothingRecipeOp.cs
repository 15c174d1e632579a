/*
 * Two interchangeable sources of clothing recipes behind ClothingDataInterface. ClothingDataOp
 * keeps them as a serializable array of id/recipe pairs, and ClothingData reads them from its
 * container's dictionary. ClothingDataOp.Clone builds the array from a ClothingData by
 * deep-copying each recipe. After that, lookups scan the array linearly and enumeration yields
 * pairs in array order.
 */
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

[System.Serializable]
public class ClothingDataOp : ClothingDataInterface
{
    public ClothingDataOp.Item[] m_items;

    /// <summary>
    /// When data or its container is null nothing is assigned, so m_items keeps its old contents.
    /// Otherwise the array is replaced wholesale, sized to the key count, and each recipe goes
    /// through DeepCloneJson, so the stored recipes are separate objects from the source's.
    /// </summary>
    public void Clone(ClothingData data)
    {
        int itemIndex = 0;
        if (data != null && data.GetContainer() != null)
        {
            XDictionary<string, ClothingRecipe> recipes = data.GetContainer().m_clothingRecipes;
            m_items = new Item[recipes.Keys.Count];
            foreach (string key in recipes.Keys)
            {
                m_items[itemIndex++] = new Item()
                {
                    m_id = key,
                    m_data = recipes[key].DeepCloneJson()
                };
            }
        }
    }

    /// <summary>
    /// Linear search with string equality on the id. A null m_items counts as empty, and if ids
    /// repeat, the first entry wins.
    /// </summary>
    public bool TryGetItem(string id, out ClothingRecipe data)
    {
        for (int i = m_items == null ? 0 : m_items.Length, index = 0; index < i; ++index)
        {
            if (m_items[index].m_id == id)
            {
                data = m_items[index].m_data;
                return true;
            }
        }

        data = null;
        return false;
    }

    /// <summary>
    /// A lazy iterator that yields pairs in array order, reading m_items only once enumeration
    /// starts.
    /// </summary>
    public IEnumerator<KeyValuePair<string, ClothingRecipe>> GetEnumerator()
    {
        // If I enforced the item list being used, then how the hell do you do this?
        // Cause unity wont serialise a Dictionary without playing around with ISerializationCallbackReceiver,
        // Which I can't in this file cause dict version needs to work anyway.

        for (int position = 0; position < m_items.Length; ++position)
        {
            yield return new KeyValuePair<string, ClothingRecipe>(m_items[position].m_id, m_items[position].m_data);
        }
    }

    [System.Serializable]
    public struct Item : DictEntry
    {
        public string m_id;
        public ClothingRecipe m_data;

        public string Key()
        {
            return m_id;
        }

        public System.Object Data()
        {
            return m_data;
        }
    }
}

public class ClothingData : SerializableContainer<ClothingRecipeContainer>, ClothingDataInterface
{
    public bool TryGetItem(string id, out ClothingRecipe data)
    {
        // Delegates to the dictionary and so needs GetContainer() to return a container.
        return GetContainer().m_clothingRecipes.TryGetValue(id, out data);
    }

    public IEnumerator<KeyValuePair<string, ClothingRecipe>> GetEnumerator()
    {
        return GetContainer().m_clothingRecipes.GetEnumerator();
    }
}
