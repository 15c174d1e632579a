/// <summary>
/// Four rarity levels, ordered from Common (0) to Exclusive (3).
/// </summary>
public enum ItemRarity
{
    Common,
    Rare,
    Legendary,
    Exclusive
}
