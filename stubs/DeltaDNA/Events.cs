// Stand-in for the DeltaDNA analytics SDK (namespace DeltaDNA): GameEvent, Engagement, Product, ImageMessage.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent
    {
        public GameEvent(string name) { Name = name; }

        public string Name { get; private set; }
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public GameEvent AddParam(string key, object value)
        {
            Parameters[key] = value;
            return this;
        }
    }

    public class Engagement
    {
        public Engagement(string decisionPoint) { DecisionPoint = decisionPoint; }

        public string DecisionPoint { get; private set; }
        /// <summary>The engage response, set when the request answers.</summary>
        public Dictionary<string, object> JSON { get; internal set; }
    }

    /// <summary>Products spent or received in a transaction event.</summary>
    public class Product
    {
        public readonly Dictionary<string, object> Contents = new Dictionary<string, object>();

        public Product SetRealCurrency(string type, int amount)
        {
            Contents["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount) { return Add("virtualCurrencies", "virtualCurrency", name, type, amount); }

        public Product AddItem(string name, string type, int amount) { return Add("items", "item", name, type, amount); }

        Product Add(string listKey, string kind, string name, string type, int amount)
        {
            object list;
            if (!Contents.TryGetValue(listKey, out list)) Contents[listKey] = list = new List<object>();
            ((List<object>)list).Add(new Dictionary<string, object> {
                { kind, new Dictionary<string, object> { { kind + "Name", name }, { kind + "Type", type }, { kind + "Amount", amount } } } });
            return this;
        }

        static readonly string[] s_noMinorUnit = { "BIF", "CLP", "DJF", "GNF", "ISK", "JPY", "KMF", "KRW", "PYG", "RWF", "UGX", "VND", "VUV", "XAF", "XOF", "XPF" };
        static readonly string[] s_threeMinorUnits = { "BHD", "IQD", "JOD", "KWD", "LYD", "OMR", "TND" };

        /// <summary>An amount in the currency's minor units (ISO 4217 exponent); 0 for a code that is not three letters.</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            if (code == null || code.Length != 3) return 0;
            code = code.ToUpperInvariant();
            int exponent = Array.IndexOf(s_noMinorUnit, code) >= 0 ? 0 : Array.IndexOf(s_threeMinorUnits, code) >= 0 ? 3 : 2;
            for (int i = 0; i < exponent; i++) value *= 10;
            return (int)decimal.Truncate(value);
        }
    }

    /// <summary>An engagement's image message. No image is ever downloaded here, so it never becomes ready.</summary>
    public class ImageMessage
    {
        public class EventArgs
        {
            public string ID { get; internal set; }
            public string ActionValue { get; internal set; }
        }

        public event Action OnDidReceiveResources;
        public event Action<EventArgs> OnAction;

        public Dictionary<string, object> Parameters { get; private set; }

        public static ImageMessage Create(Engagement engagement)
        {
            object p = null;
            if (engagement != null && engagement.JSON != null) engagement.JSON.TryGetValue("parameters", out p);
            return new ImageMessage { Parameters = p as Dictionary<string, object> ?? new Dictionary<string, object>() };
        }

        /// <summary>
        /// Empty here, so OnDidReceiveResources is never raised; the DeltaDNA SDK downloads the
        /// message's image and raises that event when it is done.
        /// </summary>
        public void FetchResources() { }
        public bool IsReady() { return false; }
        /// <summary>
        /// Does nothing here, whereas the DeltaDNA SDK shows the message as a popup.
        /// </summary>
        public void Show() { }
    }
}
