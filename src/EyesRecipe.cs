/// <summary>
/// Eye recipe: the common item data plus one material asset reference.
/// </summary>
[System.Serializable]
public class EyesRecipe : CustomDataBase
{
    [AssetString(typeof(UnityEngine.Material))]
    public string m_material;
}
