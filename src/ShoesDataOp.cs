/*
 * Holds shoe recipes as a serializable array of id and recipe pairs copied from ShoesData. It
 * offers the same lookup and enumeration by scanning that array.
 */
using XDictionary = BRIBERO.XDictionary<string, ShoesRecipe>;

[System.Serializable()]
public class ShoesDataOp : ShoesDataInterface
{
	[System.Serializable()]
	public struct Item : DictEntry
	{
		public string	m_id;
		public ShoesRecipe	m_data;
		
		public string Key() { return m_id; }
		public object Data() { return m_data; }
	}
	
	
	public	Item[]	m_items	= null;
	public			ShoesDataOp()
	{
		
	}
	public void Clone(ShoesData data)
	{
		int index = 0;
		// With no data or container, m_items keeps its previous value. Otherwise each recipe is
		// deep-cloned through JSON, so later edits here don't reach the source.
		if(data != null && data.GetContainer() != null)
		{
			XDictionary shoes = data.GetContainer().m_shoesRecipes;
			m_items = new Item[shoes.Keys.Count];
			foreach(string id in shoes.Keys)
			{
				ref Item item = ref m_items[index++];
				item = new Item();
				item.m_id = id;
				item.m_data = ObjectCopier.DeepCloneJson(shoes[id]);
			}
		}
	}
	public bool TryGetShoe(string id, out ShoesRecipe data)
	{
		// A null array counts as empty, and the first item with a matching id wins.
		int itemCount = m_items == null ? 0 : m_items.Length;
		for(int i=0; i<itemCount; i++)
		{
			if(m_items[i].m_id == id)
			{
				data = m_items[i].m_data;
				return true;
			}
		}
		data = null;
		return false;
	}
	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, ShoesRecipe>> GetEnumerator()
	{
		for (int position = 0; position < m_items.Length; ++position) {
			yield return new System.Collections.Generic.KeyValuePair<string, ShoesRecipe>(m_items[position].m_id, m_items[position].m_data);
		}
	}
}
