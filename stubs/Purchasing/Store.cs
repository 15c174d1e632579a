// Stand-in for Unity IAP (UnityEngine.Purchasing): configuration, initialisation and the store controller.
// No store is reachable: purchases fail and nothing is charged or granted. Only a test's own call
// to StandInStore.CompleteNextPurchaseForTest lets one purchase succeed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = id;
            if (storeIDs != null)
                foreach (var pair in storeIDs) { storeId = pair.Value; break; }
            m_products.RemoveAll(d => d.id == id);
            m_products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Reports the configured products to the listener at once; with none, initialisation fails.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.m_products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = new List<Product>();
            foreach (ProductDefinition d in builder.m_products)
                products.Add(new Product(d, new ProductMetadata(string.Empty, d.id, string.Empty, string.Empty, 0m)));
            var controller = new StandInStoreController(listener, new ProductCollection(products));
            // The listener hears back before Initialize returns, while Unity IAP answers later,
            // once the store has replied.
            listener.OnInitialized(controller, controller);
        }
    }

    class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_listener;

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product || !product.availableToPurchase)
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            string receipt, transactionId;
            if (!StandInStore.TakeArmedPurchase(out receipt, out transactionId))
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            product.receipt = receipt;
            product.transactionID = transactionId;
            // The result of ProcessPurchase is ignored here, so returning Pending keeps nothing
            // open, while in Unity IAP a Pending purchase stays open until ConfirmPendingPurchase
            // is called.
            m_listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null) StandInStore.Confirmed.Add(product.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        /// <summary>Nothing was ever bought here, and no store is reachable to restore from.</summary>
        public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(false); }
    }

    /// <summary>Test hooks of the stand-in store. Nothing in the game, the start or a setting calls these.</summary>
    public static class StandInStore
    {
        static bool s_armed;
        static string s_receipt, s_transactionId;

        /// <summary>Ids of the products whose pending purchase the game confirmed.</summary>
        public static readonly List<string> Confirmed = new List<string>();

        /// <summary>
        /// For tests only: the next InitiatePurchase succeeds with this receipt and transaction id
        /// and goes to the listener's ProcessPurchase instead of OnPurchaseFailed.
        /// </summary>
        public static void CompleteNextPurchaseForTest(string receipt, string transactionId)
        {
            s_armed = true;
            s_receipt = receipt;
            s_transactionId = transactionId;
        }

        internal static bool TakeArmedPurchase(out string receipt, out string transactionId)
        {
            bool armed = s_armed;
            receipt = s_receipt;
            transactionId = s_transactionId;
            s_armed = false;
            s_receipt = s_transactionId = null;
            return armed;
        }
    }
}
