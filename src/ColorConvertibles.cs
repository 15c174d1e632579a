/*
 * Serializable colour recipes for hair, skin and eyes; hair holds three colours, while skin and
 * eyes hold one each.
 */
using FullInspector;
using System;
using UnityEngine;

[Serializable]
public class HairColorRecipe : CustomDataBase
{
    public UnityEngine.Color m_color;
    public UnityEngine.Color m_color2;
    public UnityEngine.Color m_color3;
}

[Serializable]
public class SkinColorRecipe : CustomDataBase
{
    public UnityEngine.Color m_color;
}

[Serializable]
public class EyeColorRecipe : CustomDataBase
{
    public UnityEngine.Color m_color;
}
