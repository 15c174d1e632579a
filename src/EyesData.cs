using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using BRIBERO;
using BRIBERO.XML;


/****************************************************
*  EyesData.cs
*  Description: Code for retrieving data on eye types available in the game
****************************************************/


// Eyes data associated with an eye recipe container
public class EyesData : SerializableContainer<EyesRecipeContainer>, EyesDataInterface
{
    // Determine whether this collection has an eyes recipe with a certain id
    public bool TryGetEyes(string id, out EyesRecipe data)
    {
        // Ids are matched by the dictionary's own key comparison, so there is one recipe per id
        // and a miss returns false with the default value in data.
        return GetContainer().m_eyesRecipes.TryGetValue(id, out data);
    }

    // Support auto-iteration through this collection using the id as the key
    public new IEnumerator<KeyValuePair<string, EyesRecipe>> GetEnumerator()
    {
        // Declared with new so it hides the base container's enumerator; pairs come out keyed by
        // eye id.
        return GetContainer().m_eyesRecipes.GetEnumerator();
    }
}
