/*
 * Plain data classes for events, transactions, server responses and messages, plus a tree of
 * layout elements that a message's content is built from. KarmaDataResult<T> turns a response
 * dictionary into a typed result: it reads "status" and, on "success", builds data of type T
 * through Deserializer.instantiateFromData. Element classes derive from DocElement, and the box
 * classes hold child lists of DocElement, so content nests to any depth. Apart from Description,
 * state lives in public fields, and every class has a parameterless constructor that leaves them
 * at their defaults.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SeldeVik {
    public class BratazoObject {
        public BratazoObject() {}
    }

    public class BratazoEvent : BratazoObject {
        public string kind;
        public Dictionary<string, object> dict;
        public string requestId;
        public BratazoMessage msg;
        public bool processed;

        /// <summary>
        /// Copies "kind" and "requestId" only when the keys exist, so either may stay null. A
        /// non-string value under either key throws InvalidCastException, and a null d throws
        /// before anything is set. dict holds the same dictionary passed in, not a copy, so later
        /// changes to it show here. processed always starts false.
        /// </summary>
        public BratazoEvent(Dictionary<string, object> d) {
            if (d.ContainsKey("kind")) this.kind = (string)d["kind"];
            if (d.ContainsKey("requestId")) this.requestId = (string)d["requestId"];
            this.dict = d;
            this.processed = false;
        }
        
        /// <summary>
        /// Leaves every field at its default, including processed as false and dict as null.
        /// </summary>
        public BratazoEvent() {}
    }


    public class BratazoTransaction : BratazoObject {
        public Dictionary<string, object> dict;
        
        public BratazoTransaction() {}
    }
 
    /// <summary>
    /// Result wrapper with a status word, an optional reason, optional messages and a payload of
    /// type T.
    /// </summary>
    public class KarmaDataResult<T> {
        public string status;
        public string reason;
        public string requestId;
        public List<BratazoMessage> messages;
        public T data;
        
        /// <summary>
        /// Sets status, messages and data only; reason and requestId stay null.
        /// </summary>
        public KarmaDataResult(string s, List<BratazoMessage> ms, T d) {
            this.status = s;
            this.messages = ms;
            this.data = d;
        }
        
        /// <summary>
        /// Builds a result with no data, for example ("fail", "timeout"), where data stays
        /// default(T).
        /// </summary>
        public KarmaDataResult(string s, string r) {
            this.status = s;
            this.reason = r;
        }

        /// <summary>
        /// "status" must be present or the indexer throws KeyNotFoundException. On "success" the
        /// "data" key is also required; a null value gives default(T), which is null for reference
        /// types and 0 for int. On "fail" the reason is read only when present, and any other
        /// status leaves both reason and data unset. messages and requestId are never filled by
        /// this constructor.
        /// </summary>
        public KarmaDataResult(Dictionary<string, object> response) {
            this.status = (string)response["status"];
            if (this.status == "success") {
                Logger.debug("Got 'success', parsing " + response["data"]);
                if (response["data"] == null) {
                    this.data = default(T);
                } else {
                    // The cast to T throws InvalidCastException if the deserializer returns an
                    // object of another type.
                    this.data = (T)Deserializer.instantiateFromData(typeof(T), response["data"]);
                }
            } else if ((this.status == "fail") && response.ContainsKey("reason")) {
                this.reason = (string)response["reason"];
            }
        }
     }

    public class BratazoMessage : BratazoObject {
        public string type;
        public string version;
        public string title;
        public int priority;
        public bool forcePortraitMode;
        public List<System.Collections.Generic.Dictionary<string, object>> actions;
        public List<DocElement> content;
 
        public BratazoMessage() {}
    }
    


    public class Description : BratazoObject {
        private List<DocElement> elements;
        
        public Description() {}
    }
    

    public class ColorSpec : BratazoObject {
        public float r;
        public float g;
        public float b;
        public float a;
        
        public ColorSpec() {}
    }

    public class MarginSpec : BratazoObject {
        public string all;
        public string top;
        public string bottom;
        public string left;
        public string right;
        
        public MarginSpec() {}
    }
    
    public class BorderSpec : BratazoObject {
        public ColorSpec color;
        public string all;
        public string top;
        public string bottom;
        public string left;
        public string right;
        
        public BorderSpec() {}
    }


    /// <summary>
    /// Base for every layout node. width and height are kept as strings, so any units or
    /// percentages are passed through unparsed.
    /// </summary>
    public class DocElement : BratazoObject {
        public string id;
        public string cls;
        public Dictionary<string, object> onClick;
        public string width;
        public string height;

        public DocElement() {}
    }

    /// <summary>
    /// Top node of a layout, adding screen limits, a scale factor and the close button's offset and
    /// size.
    /// </summary>
    public class RootElement : DocElement {
        public float maxScreenWidth;
        public float maxScreenHeight;
        public float worstCaseAspectRatio;
        public float scaleFactor;
        public string closeButtonOffsetX;
        public string closeButtonOffsetY;
        public string closeButtonWidth;
        public string closeButtonHeight;

        public RootElement() {}
    }
   
    public class TextElement : DocElement {
        public string text;
        public string font;
        public int fontSize;
        public string alignment;
        public ColorSpec color;

        public TextElement() {}
    }

    public class ImageElement : DocElement {
        public string url;
        public string mimeType;
        /// <summary>
        /// These hide DocElement.width and DocElement.height. Code that holds the object as a
        /// DocElement reads the base pair, which is a separate pair of fields.
        /// </summary>
        public string width;
        public string height;

        public ImageElement() {}
    }

    /// <summary>
    /// Container with its own spacing, border, background and ordered children. Each child may
    /// itself be a box, which is what makes content a tree.
    /// </summary>
    public class VboxElement : DocElement {
        public string alignment;
        public string padding;
        public string margin;
        public MarginSpec margins;
        public BorderSpec border;
        public ColorSpec backgroundColor;
        public List<DocElement> children;

        public VboxElement() {}
    }

    /// <summary>
    /// Same fields as VboxElement; the two are separate classes, so code tells them apart only by
    /// type.
    /// </summary>
    public class HboxElement : DocElement {
        public string alignment;
        public string padding;
        public string margin;
        public MarginSpec margins;
        public BorderSpec border;
        public ColorSpec backgroundColor;
        public List<DocElement> children;

        public HboxElement() {}
    }
    /// <summary>
    /// Like the other boxes, with an extra borderWidth string next to the BorderSpec.
    /// </summary>
    public class ScrollboxElement : DocElement {
        public string alignment;
        public string padding;
        public string margin;
        public MarginSpec margins;
        public BorderSpec border;
        public string borderWidth;
        public ColorSpec backgroundColor;
        public List<DocElement> children;

        public ScrollboxElement() {}
    }


    /// <summary>
    /// Layout node carrying a direction and a float weight.
    /// </summary>
    public class FillElement : DocElement {
        public string direction;
        public float weight;

        public FillElement() {}
    }
}
