namespace Nebula {
    /// <summary>
    /// A value that NebulaFactory turns into the plain value it sends.
    /// </summary>
    public interface IAnalyticsSerialisable {
        object ToAnalyticsValue();
    }
}
