/*
 * Serializable holder of the makeup recipe dictionary, keyed by id.
 */
using System;
using BRIBERO;
using BRIBERO.XML;

[Serializable]
public class MakeupRecipeContainer
{
    public XDictionary<string, MakeupRecipe> m_MakeupRecipes;
}
