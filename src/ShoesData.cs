/*
 * Reads shoe recipes by id from a loaded XML serializable container, passing both lookup and
 * enumeration straight to its recipe dictionary.
 */
using SerializableContainer = BRIBERO.XML.SerializableContainer<ShoesRecipeContainer>;

public class ShoesData : SerializableContainer, ShoesDataInterface {
	
	public ShoesData()
	{
		
	}
	
	public bool TryGetShoe(string id, out ShoesRecipe data)			{ return GetContainer().m_shoesRecipes.TryGetValue(id, out data); }
	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, ShoesRecipe>> GetEnumerator()
	{
		return GetContainer().m_shoesRecipes.GetEnumerator();
	}
}
