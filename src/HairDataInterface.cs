/*
 * Looks up hair recipes and hair colour recipes by id; each kind has its own enumerator of
 * id-recipe pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface HairDataInterface
{
    bool TryGetHair(string id, out HairRecipe data);
    bool TryGetHairColour(string id, out HairColorRecipe data);
    IEnumerator<KeyValuePair<string, HairRecipe>> GetEnumerator();
    IEnumerator<KeyValuePair<string, HairColorRecipe>> GetColourEnumerator();
}
