/*
 * Looks up and enumerates makeup recipes by id through the dictionary in the loaded container.
 */
using System.Collections.Generic;
using BRIBERO.XML;

public class MakeupData : SerializableContainer<MakeupRecipeContainer>, MakeupDataInterface
{
    public bool TryGetItem(string id, out MakeupRecipe data)
    {
        return GetContainer().m_MakeupRecipes.TryGetValue(id, out data);
    }
    public IEnumerator<KeyValuePair<string, MakeupRecipe>> GetEnumerator()
    {
        return GetContainer().m_MakeupRecipes.GetEnumerator();
    }
}
