namespace FullInspector {
    /// <summary>
    /// A shared instance uses the basic singleton pattern, but persists across scenes.
    /// </summary>
    public abstract class SharedInstance<T> : SharedInstance<T, FullSerializerSerializer> {
    }
}
