/*
 * Holds makeup recipes as a serializable array of id and recipe pairs, filled by copying a
 * MakeupData dictionary, and answers lookups by scanning that array.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MakeupDataOp : MakeupDataInterface
{
    [Serializable]
    public struct Item : DictEntry
    {
        public string m_id;
        public MakeupRecipe m_data;
        public string Key() { return m_id; }
        public object Data () { return m_data; }
    }
    public Item[] m_items;

    /// <summary>
    /// Null data or a null container leaves m_items as it was; otherwise the array is rebuilt with
    /// one entry per key, each recipe passed through ObjectCopier.DeepCloneJson.
    /// </summary>
    public void Clone( MakeupData data)
    {
        int position = 0;
        if (data != null && data.GetContainer() != null)
        {
            BRIBERO.XDictionary<string, MakeupRecipe> sourceDict = data.GetContainer().m_MakeupRecipes;
            m_items = new Item[sourceDict.Keys.Count];
            foreach (string id in sourceDict.Keys)
            {
                m_items[position++] = new Item
                {
                    m_id = id,
                    m_data = ObjectCopier.DeepCloneJson(sourceDict[id])
                };
            }
        }
    }
    public bool TryGetItem(string id, out MakeupRecipe data)
    {
        // Linear search: a null array acts as empty, and the first entry with a matching id wins.
        int length = m_items != null ? m_items.Length : 0;
        for (int position = 0; position < length; position++)
        {
            if (m_items[position].m_id == id)
            {
                data = m_items[position].m_data;
                return true;
            }
        }
        data = null;
        return false;
    }
    public IEnumerator<KeyValuePair<string, MakeupRecipe>> GetEnumerator()
    {
        for (int position = 0; position < m_items.Length; position++)
        {
            yield return new KeyValuePair<string, MakeupRecipe>(m_items[position].m_id, m_items[position].m_data);
        }
    }
}
