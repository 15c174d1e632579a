/*
 * Serializable wrapper holding eye recipes keyed by id in an XDictionary.
 */
using FullInspector;
using UnityEngine;
using BRIBERO.XML;
using BRIBERO;

[System.Serializable]
public class EyesRecipeContainer
{

    public XDictionary<string, EyesRecipe> m_eyesRecipes;
}
