/*
 * Makeup recipe that names its material by asset string.
 */
using System;
using UnityEngine;

[Serializable]
public class MakeupRecipe : CustomDataBase
{
    [AssetStringAttribute(typeof(Material))]
    public string m_material;
}
