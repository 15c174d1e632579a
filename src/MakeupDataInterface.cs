/*
 * Makeup recipe lookup by id, enumerable as id-recipe key-value pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface MakeupDataInterface
{
    bool TryGetItem(string id, out MakeupRecipe data);
    IEnumerator<KeyValuePair<string, MakeupRecipe>> GetEnumerator();
}
