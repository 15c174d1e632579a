/*
 * Keeps each foldout's expanded state. The metadata item is serialized by
 * tkFoldoutGraphMetadataSerializer, stored on a hidden component and exposed through the provider.
 */
using System;
using UnityEngine;

namespace FullInspector.Internal {
    [Serializable]
    public class tkFoldoutMetadata : IGraphMetadataItemPersistent {
        public bool IsExpanded;

        /// <summary>
        /// Returns false for an expanded foldout, so only collapsed ones are serialized.
        /// </summary>
        bool IGraphMetadataItemPersistent.ShouldSerialize() {
            return !IsExpanded;
        }
    }

    [AddComponentMenu("")]
    public class tkFoldoutMetadataStorageComponent
        : fiBaseStorageComponent<tkFoldoutGraphMetadataSerializer> {
    }

    [Serializable]
    public class tkFoldoutGraphMetadataSerializer
        : fiGraphMetadataSerializer<tkFoldoutMetadata> {
    }

    public class tkFoldoutMetadataProvider
        : fiPersistentEditorStorageMetadataProvider<tkFoldoutMetadata, tkFoldoutGraphMetadataSerializer> {
    }
}
