// Stand-in for Unity IAP (billing: answers unpaid; only a test's own call makes the store approve a purchase), written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        private StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        private ConfigurationBuilder() { }
        /// <summary>
        /// The modules are ignored and no store is chosen, whereas Unity IAP uses them to pick the
        /// platform store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Any(d => d.id == id)) definitions.Add(new ProductDefinition(id, type));
            return this;
        }

        internal List<ProductDefinition> Definitions => definitions;
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, bool availableToPurchase, string receipt = null)
        {
            this.definition = definition;
            this.availableToPurchase = availableToPurchase;
            this.receipt = receipt;
            // No store answered, so there is no price, title or currency: plain empty placeholders.
            metadata = new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m);
        }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string receipt { get; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly Product[] items;
        internal ProductCollection(Product[] items) { this.items = items; }
        public Product[] all => items;
        public Product WithID(string id) => items.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> approveNext = new HashSet<string>();

        // A test's own call: the next purchase of this product is approved by the store (its receipt is still unverifiable).
        public static void TestApproveNextPurchase(string productId)
        {
            lock (approveNext) approveNext.Add(productId);
        }

        internal static bool TakeApproval(string productId)
        {
            lock (approveNext) return approveNext.Remove(productId);
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.Definitions.Select(d => new Product(d, true)).ToArray();
            // OnInitialized runs synchronously inside Initialize, with every product available and
            // OnInitializeFailed never called. Unity IAP initializes asynchronously and can fail.
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
        }

        private sealed class ExtensionProvider : IExtensionProvider { }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable), false), PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                // Without a test approval, the purchase fails with PurchasingUnavailable instead
                // of going through a store's purchase flow. Each approval covers one purchase.
                if (!TakeApproval(productId))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    return;
                }
                // The receipt is plain text, not the JSON (Store, TransactionID, Payload) that
                // Unity IAP receipts are.
                var bought = new Product(product.definition, product.availableToPurchase, "test-approved purchase of " + productId + " (not a store receipt)");
                // ProcessPurchase is called synchronously and its result is ignored. Unity IAP
                // calls back later and holds a Pending purchase until ConfirmPendingPurchase.
                listener.ProcessPurchase(new PurchaseEventArgs(bought));
            }
        }
    }
}
