namespace BRIBERO
{
    /// <summary>
    /// Framework logging. Errors always reach the engine console, unlike XDebug, whose calls only
    /// exist in cheat builds.
    /// </summary>
    public static class Debug
    {
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
