using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// The default context to use when no other parameter is provided.
    /// </summary>
    public class tkDefaultContext : tkContextLabelRequest {
        /// <summary>
        /// Auto-property with no initializer, so the label stays null until a caller assigns one.
        /// </summary>
        public GUIContent Label {
            get;
            set;
        }
    }

    /// <summary>
    /// Convenience alias for tk with the tkDefaultContext. This should probably not be used in
    /// production code as there is no benefit to using this alias rather than the explicit syntax.
    /// </summary>
    public class tk<T> : tk<T, tkDefaultContext> {
    }
}
