/*
 * Serializable wrapper holding clothing recipes keyed by id in an XDictionary.
 */
using FullInspector;
using UnityEngine;
using BRIBERO;
using BRIBERO.XML;

[System.Serializable]
public class ClothingRecipeContainer
{
    public XDictionary<string, ClothingRecipe> m_clothingRecipes;
}
