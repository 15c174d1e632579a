// Stand-in for Unity IAP (UnityEngine.Purchasing): products, their definitions and metadata.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    /// <summary>Store-specific ids of one product: store name to id.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) m_ids[store ?? string.Empty] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>What a store reports about a product. No store answers here, so there is no price.</summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product starts available here, while in Unity IAP availability comes from the
            // store's answer during initialisation.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> m_byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<Product> products)
        {
            foreach (Product p in products) m_byId[p.definition.id] = p;
        }

        /// <summary>The product configured under this id, or null.</summary>
        public Product WithID(string id)
        {
            Product p;
            return id != null && m_byId.TryGetValue(id, out p) ? p : null;
        }
    }
}
