/*
 * Looks up head, skin colour and eye colour recipes by id through separate TryGet methods, and
 * gives each of the three kinds its own enumerator of id-recipe pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface HeadDataInterface
{
    bool TryGetHead(string id, out HeadRecipe data);
    bool TryGetSkinColor(string id, out SkinColorRecipe data);
    bool TryGetEyeColor(string id, out EyeColorRecipe data);
    IEnumerator<KeyValuePair<string, HeadRecipe>> GetEnumerator();
    IEnumerator<KeyValuePair<string, SkinColorRecipe>> GetSkinEnumerator();
    IEnumerator<KeyValuePair<string, EyeColorRecipe>> GetEyeEnumerator();
}
