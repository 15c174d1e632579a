/*
 * Clothing recipe lookup by id, also enumerable as id-recipe key-value pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface ClothingDataInterface
{
    bool TryGetItem(string id, out ClothingRecipe data);
	IEnumerator<KeyValuePair<string, ClothingRecipe>> GetEnumerator();
}
