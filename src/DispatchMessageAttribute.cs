/// <summary>
/// Internal callback that takes one message string and returns nothing.
/// </summary>
internal delegate void DispatchMessage(string msg);
