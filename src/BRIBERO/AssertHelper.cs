namespace BRIBERO
{
    /// <summary>
    /// A failed assertion is logged as an error and execution carries on.
    /// </summary>
    public static class AssertHelper
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError("Assertion failed: " + message);
            }
        }
    }
}
