// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that lists the configured products without
// prices and answers every purchase unpaid. Only a test's own call (StandardPurchasingModule.
// TestPaysNextPurchase) makes it pay one purchase. Answers come on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseProcessingResult { Complete }

    /// <summary>Named by the game's listener; the store here always initializes.</summary>
    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { ProductUnavailable, UserCancelled, PaymentDeclined }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        /// <summary>For tests only: the next purchase is paid (ProcessPurchase with a receipt) instead of
        /// failing. Reset after that purchase.</summary>
        public static bool TestPaysNextPurchase;

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => instance;
    }

    public interface IGooglePlayConfiguration
    {
        void SetPublicKey(string key);
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();

        ConfigurationBuilder() { }

        /// <summary>
        /// The module argument is ignored and every call gives a new, empty builder, whereas Unity
        /// IAP builds its configuration from the module passed in.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// The type is dropped: ProductDefinition here records only the id, while in Unity IAP it
        /// also carries the product's type.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id));
            return this;
        }

        public T Configure<T>()
        {
            if (googlePlay is T configuration) return configuration;
            throw new ArgumentException("No store configuration " + typeof(T).Name);
        }

        sealed class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            public void SetPublicKey(string key) { }
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }

        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Price, title and description are the same fixed text for every product, unlike Unity
        /// IAP, where they come from the store's listing once it has initialized.
        /// </summary>
        public string localizedPriceString => "";
        public string localizedTitle => "";
        public string localizedDescription => "";
    }

    /// <summary>A configured product. The store has no listing (no title, no price) for it, so it is not
    /// available to purchase.</summary>
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase => false;
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(IEnumerable<Product> products) { all = products.ToArray(); }

        public Product[] all { get; }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IStoreListener
    {
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products.Select(d => new Product(d)));
            NextFrame(() => listener.OnInitialized(store, store));
        }

        /// <summary>Runs the action once, on the next frame: the stand-ins' answers that come a frame later.</summary>
        internal static void NextFrame(Action action)
        {
            Action run = null;
            run = () => { PlayerLoop.Updated -= run; action(); };
            PlayerLoop.Updated += run;
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            int transactions;

            public Store(IStoreListener listener, IEnumerable<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                bool known = product != null;
                bool pays = known && StandardPurchasingModule.TestPaysNextPurchase;
                product = product ?? new Product(new ProductDefinition(productId));
                StandardPurchasingModule.TestPaysNextPurchase = false;
                Console.Error.WriteLine("[Purchasing] purchase of " + productId + (pays ? ": paid (test)" : ": not paid"));
                NextFrame(() =>
                {
                    if (!pays)
                    {
                        listener.OnPurchaseFailed(product, known ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.ProductUnavailable);
                        return;
                    }
                    product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"standin." + (++transactions) + "\",\"Payload\":\"\"}";
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            public T GetExtension<T>()
            {
                if (this is T extension) return extension;
                throw new ArgumentException("No store extension " + typeof(T).Name);
            }

            /// <summary>
            /// Always reports success on the next frame and replays no earlier purchase through
            /// ProcessPurchase, unlike Unity IAP, where the store's answer decides both.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) => NextFrame(() => callback(true));

            /// <summary>
            /// The callback is never kept or called, so no deferred purchase is ever reported,
            /// unlike Unity IAP on Apple stores.
            /// </summary>
            public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
        }
    }
}
