/*
 * Serializable copy of the eye recipes, stored as an id/recipe array in the same way as
 * ClothingDataOp. Clone replaces the array with deep copies of an EyesData container's recipes and
 * leaves it as it was when there is no source. TryGetEyes scans the array linearly and returns the
 * first id match, and the enumerator yields pairs in array order.
 */
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

[System.Serializable]
public class EyesDataOp : EyesDataInterface
{
    public Item[] m_items;

    /// <summary>
    /// Unlike ClothingDataOp.Item, this entry does not implement DictEntry.
    /// </summary>
    [System.Serializable]
    public struct Item
    {
        public string m_id;
        public EyesRecipe m_data;
    }

    public void Clone(EyesData data)
    {
        if (data != null && data.GetContainer() != null)
        {
            int itemIndex = 0;
            XDictionary<string, EyesRecipe> recipes = data.GetContainer().m_eyesRecipes;
            m_items = new Item[recipes.Keys.Count];
            foreach (string key in recipes.Keys)
            {
                Item item = new Item()
                {
                    m_id = key,
                    m_data = recipes[key].DeepCloneJson()
                };
                m_items[itemIndex++] = item;
            }
        }
    }

    /// <summary>
    /// A null m_items counts as empty, and data is set to null when there is no match.
    /// </summary>
    public bool TryGetEyes(string id, out EyesRecipe data)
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

    public IEnumerator<KeyValuePair<string, EyesRecipe>> GetEnumerator()
    {
        // See comment in ClothingDataOp
        for (int i = 0; i < m_items.Length; ++i)
        {
            yield return new KeyValuePair<string, EyesRecipe>(m_items[i].m_id,m_items[i].m_data);
        }
    }
}
