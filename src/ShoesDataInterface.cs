/*
 * Shoe recipe lookup by id, also enumerable as id-recipe pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface ShoesDataInterface
{
    bool TryGetShoe(string id, out ShoesRecipe data);
	IEnumerator<KeyValuePair<string, ShoesRecipe>> GetEnumerator();
}
