/// <summary>
/// Returns how many of an item, given by its id string, is held.
/// </summary>
public interface PlayerInventoryInterface
{
    int GetQuantityOf(string itemId);
}
