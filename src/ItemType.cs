/// <summary>
/// Item kinds; DanceCard aliases DanceMove, both are zero, so Clothing is one.
/// </summary>
public enum ItemType
{
    DanceMove, DanceCard = DanceMove,
    Clothing,
    Currency,
    Gacha,
    SingleSpin,
    Trophy,
    Accessory,
    ProDancer
}
