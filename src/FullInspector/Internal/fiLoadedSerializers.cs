/*
 * Reports FullSerializerMetadata both as the default serializer provider and as the only entry in
 * the loaded list.
 */
using System;

namespace FullInspector.Internal {
    public class fiLoadedSerializers : fiILoadedSerializers {
        public Type DefaultSerializerProvider {
            get { return typeof (FullInspector.Serializers.FullSerializer.FullSerializerMetadata); }
        }

        public Type[] AllLoadedSerializerProviders {
            get {
                // Builds a new one-element array on every read.
                return new[] { typeof(FullInspector.Serializers.FullSerializer.FullSerializerMetadata) };
            }
        }
    }
}
