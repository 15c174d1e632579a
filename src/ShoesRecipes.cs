/*
 * Serializable shoe recipes that name their mesh and material assets by string, stored in a
 * container keyed by string.
 */
using FullInspector;
using System;
using UnityEngine;

using BRIBERO;

[Serializable]
public class ShoesRecipe : CustomDataBase
{
    [AssetString(typeof(GameObject))]
    public string m_mesh = null;
    [AssetString(typeof(Material))]
    public string m_material = null;
}

[Serializable]
public class ShoesRecipeContainer
{
    public XDictionary<string, ShoesRecipe> m_shoesRecipes;
}
