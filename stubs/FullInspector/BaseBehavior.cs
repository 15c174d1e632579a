// Stand-in for FullInspector: the serializer bases and the behaviour/asset base classes.
using UnityEngine;

namespace FullInspector {
    /// <summary>Base of the serializers a behaviour can name; the stand-in serializes nothing itself.</summary>
    public abstract class BaseSerializer {
    }

    /// <summary>The default serializer; the engine stand-in keeps the fields as they are.</summary>
    public class FullSerializerSerializer : BaseSerializer {
    }

    /// <summary>
    /// A MonoBehaviour whose state the inspector serializer keeps. Here the fields stay on the
    /// object, so there is no state to save or restore.
    /// </summary>
    public abstract class BaseBehavior<TSerializer> : MonoBehaviour
        where TSerializer : BaseSerializer {
        protected virtual void Awake() {
        }
    }

    /// <summary>The ScriptableObject counterpart of BaseBehavior.</summary>
    public abstract class BaseScriptableObject<TSerializer> : ScriptableObject
        where TSerializer : BaseSerializer {
        protected virtual void OnEnable() {
        }
    }

    /// <summary>An asset that holds one shared value.</summary>
    public class SharedInstance<T, TSerializer> : BaseScriptableObject<TSerializer>
        where TSerializer : BaseSerializer {
        public T Instance;
    }

    /// <summary>Marks a type whose values are only edited in the inspector.</summary>
    public interface fiInspectorOnly {
    }

    /// <summary>A value kept in the editor's graph metadata.</summary>
    public interface IGraphMetadataItemPersistent {
        bool ShouldSerialize();
    }
}

namespace FullInspector.Internal {
    /// <summary>Tells which serializers are present.</summary>
    public interface fiILoadedSerializers {
        System.Type DefaultSerializerProvider { get; }
        System.Type[] AllLoadedSerializerProviders { get; }
    }

    /// <summary>A component that shows one value of type T in the inspector.</summary>
    public class fiPropertyDrawerMonoBehaviorContainer<T> : BaseBehavior<FullSerializerSerializer> {
        public T Item;
    }

    /// <summary>Editor storage of metadata per object; unused outside the editor.</summary>
    public class fiBaseStorageComponent<T> : MonoBehaviour {
    }

    /// <summary>Editor metadata of a serialized graph; unused outside the editor.</summary>
    [System.Serializable]
    public class fiGraphMetadataSerializer<TPersistentData>
        where TPersistentData : IGraphMetadataItemPersistent {
    }

    /// <summary>Hands out editor metadata; unused outside the editor.</summary>
    public class fiPersistentEditorStorageMetadataProvider<TItem, TStorage>
        where TItem : IGraphMetadataItemPersistent, new() {
    }
}

namespace FullInspector.Serializers.FullSerializer {
    /// <summary>Describes the default serializer.</summary>
    public class FullSerializerMetadata {
    }
}

namespace FullSerializer {
    /// <summary>The serializer behind FullSerializerSerializer; src/ names only its namespace.</summary>
    public class fsSerializer {
    }
}
