/*
 * Eyes recipe lookup by id, plus an enumerator over id-recipe pairs.
 */
using System.Collections;
using System.Collections.Generic;

public interface EyesDataInterface
{
    bool TryGetEyes(string id, out EyesRecipe data);
	IEnumerator<KeyValuePair<string, EyesRecipe>> GetEnumerator();
}
