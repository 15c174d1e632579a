namespace BRIBERO.AssetBundles
{
    /// <summary>
    /// Where an asset lives: the bundle's name and the asset's name inside it.
    /// </summary>
    public struct AssetDefinition
    {
        public string bundleName;
        public string assetName;
    }
}
