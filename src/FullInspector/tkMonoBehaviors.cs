namespace FullInspector {
    /**
     * @deprecated Inherit directly from fiBaseMonoBehavior or BaseBehavior. This does nothing and
     * will be removed some time in the future.
     */
    public abstract class BaseBehavior : BaseBehavior<FullSerializerSerializer> {
    }

    /**
     * @deprecated Inherit directly from fiBaseScriptableObject or BaseScriptableObject. This does nothing and
     * will be removed some time in the future.
     */
    public abstract class BaseScriptableObject : BaseScriptableObject<FullSerializerSerializer> {
    }
}
