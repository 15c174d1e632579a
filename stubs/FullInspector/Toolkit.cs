// Stand-in for FullInspector: the editor toolkit (tk) that custom editors are built with; plain holders.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FullInspector {
    /// <summary>One control of an editor layout.</summary>
    public interface tkIControl {
    }

    /// <summary>A context that can give a label.</summary>
    public interface tkContextLabelRequest {
        GUIContent Label { get; }
    }

    /// <summary>The editor a type builds for itself.</summary>
    public class tkControlEditor {
        public tkIControl Control;

        public tkControlEditor(tkIControl control) {
            Control = control;
        }
    }

    /// <summary>A type that builds its own editor.</summary>
    public interface tkCustomEditor {
        tkControlEditor GetEditor();
    }

    /// <summary>The controls to build an editor of T with.</summary>
    public class tk<T, TContext> {
        /// <summary>Controls side by side, each with a width (0: fills the rest).</summary>
        public class HorizontalGroup : tkIControl, IEnumerable<tkIControl> {
            public readonly List<tkIControl> Controls = new List<tkIControl>();
            public readonly List<float> Widths = new List<float>();

            public void Add(tkIControl control) {
                Add(0, control);
            }

            public void Add(float width, tkIControl control) {
                Controls.Add(control);
                Widths.Add(width);
            }

            /// <summary>Adds an empty gap of the width.</summary>
            public void Add(float width) {
                Add(width, null);
            }

            public IEnumerator<tkIControl> GetEnumerator() {
                return Controls.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }

        /// <summary>Edits the member of T with the name.</summary>
        public class PropertyEditor : tkIControl {
            public string MemberName;

            public PropertyEditor(string memberName) {
                MemberName = memberName;
            }
        }

        /// <summary>A button that calls the method of T with the name.</summary>
        public class Button : tkIControl {
            public string MethodName;

            public Button(string methodName) {
                MethodName = methodName;
            }
        }
    }
}
