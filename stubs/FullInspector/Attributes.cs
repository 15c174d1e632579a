// Stand-in for FullInspector: the inspector attributes (markers only; no inspector runs here).
using System;

namespace FullInspector {
    /// <summary>Orders a member among the shown ones.</summary>
    public class InspectorOrderAttribute : Attribute {
        public double Order;

        public InspectorOrderAttribute(double order) {
            Order = order;
        }
    }

    /// <summary>Shows a method as a button.</summary>
    public class InspectorButtonAttribute : Attribute {
    }

    /// <summary>Edits a number with a slider between Min and Max.</summary>
    public class InspectorRangeAttribute : Attribute {
        public float Min;
        public float Max;

        public InspectorRangeAttribute(float min, float max) {
            Min = min;
            Max = max;
        }
    }

    /// <summary>Shows a member under another name.</summary>
    public class InspectorNameAttribute : Attribute {
        public string DisplayName;

        public InspectorNameAttribute(string displayName) {
            DisplayName = displayName;
        }
    }

    /// <summary>Shows a member without letting it be edited.</summary>
    public class InspectorDisabledAttribute : Attribute {
    }

    /// <summary>Edits a list one element at a time.</summary>
    public class InspectorDatabaseEditorAttribute : Attribute {
    }
}
