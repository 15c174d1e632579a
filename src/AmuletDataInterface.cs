/*
 * Amulet lookup that returns an AccessoryRecipe by id and enumerates id-recipe pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface AmuletDataInterface
{
    bool TryGetAmulet(string id, out AccessoryRecipe data);
    IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator();
}
