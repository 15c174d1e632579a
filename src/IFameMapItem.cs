/// <summary>
/// Internal item whose passed state is set, together with a force flag.
/// </summary>
internal interface IFameMapItem
{
    void SetBeenPassed(bool passed, bool force);
}
