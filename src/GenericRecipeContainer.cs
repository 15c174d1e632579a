using FullInspector;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

/// <summary>
/// Holds id and data pairs as an array so Unity can serialise them where a dictionary would not
/// survive.
/// </summary>
public class GenericRecipeContainer<T> where T : DictEntry
{
    [SerializeField]
    public Item[] m_items;

    [System.Serializable]
    public struct Item
    {
        public string m_id;
        public T m_data;
    }

    // These functions are just here to restrict the static arguments' types
    // Since the structures are generic, and can be static types, we cannot concretely specify them (But also cannot have one with everything as inheritance is required for the specialisations I think)
    // See FIxedDataClasses.cs for implementations of these methods
    public static bool TryGetItem(T[] container, string id, out T data)
    {
        // A null container counts as empty and the lookup returns false. The search is linear, and
        // with duplicate keys the first match wins.
        for (int i = container == null ? 0 : container.Length, index = 0; index < i; ++index)
        {
            if (container[index].Key() == id)
            {
                // The cast assumes Data() returns a T; an entry whose payload has another type
                // throws here.
                data = (T)container[index].Data();
                return true;
            }
        }

        data = default(T);
        return false;
    }
}
