/*
 * Holds amulet recipes, stored as AccessoryRecipe, behind AmuletDataInterface in two forms.
 * AmuletData reads the XDictionary in its container directly. AmuletDataOp copies that dictionary
 * into an array of id and recipe pairs through Clone and then scans the array for each lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using BRIBERO;
using BRIBERO.XML;

[System.Serializable]
public class AmuletRecipeContainer
{
    public AmuletRecipeContainer() { }
    public XDictionary<string, AccessoryRecipe> m_amuletRecipes;
}

[System.Serializable]
public class AmuletDataOp : AmuletDataInterface
{
    [System.Serializable]
    public struct Item
    {
        public string m_id;
        public AccessoryRecipe m_data;
    }
    
    public Item[] m_items;
    
    public AmuletDataOp() { }

    /// <summary>
    /// Skips null data or a null container, keeping any earlier m_items. Otherwise it rebuilds the
    /// array in the dictionary's key order and passes each recipe through ObjectCopier.CloneRecipe.
    /// </summary>
    public void Clone(AmuletData data)
    {
        if (data != null && data.GetContainer() != null)
        {
            int index = 0;

            var recipes = data.GetContainer().m_amuletRecipes;
            m_items = new Item[recipes.Keys.Count];

            foreach (var recipe in recipes.Keys)
            {
                var item = new Item();
                item.m_id = recipe;
                item.m_data = ObjectCopier.CloneRecipe(recipes[recipe]);
                m_items[index++] = item;
            }
        }
    }

    /// <summary>
    /// Returns false and a null recipe when m_items is null or no id matches. Ids compare by string
    /// value, and the first match wins.
    /// </summary>
    public bool TryGetAmulet(string id, out AccessoryRecipe data)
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

    public IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator()
    {
        for (int position = 0; position < m_items.Length; position++)
            yield return new KeyValuePair<string, AccessoryRecipe>(m_items[position].m_id, m_items[position].m_data);
    }
}

public class AmuletData : SerializableContainer<AmuletRecipeContainer>, AmuletDataInterface
{
    public bool TryGetAmulet(string id, out AccessoryRecipe data)
    {
        return GetContainer().m_amuletRecipes.TryGetValue(id, out data);
    }
    
    public IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator()
    {
        return GetContainer().m_amuletRecipes.GetEnumerator();
    }
}
